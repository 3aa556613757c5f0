/*
 * Device settings with no logic of their own. OpeningTime, DisplayModeType, RecognitionDistance
 * and RecognitionScore are ints that default to 0. Every other setting, including
 * RecognitionInterval and LedOpenTime, is a string that defaults to null, so its text format is
 * left to whoever fills it.
 */
namespace AP_FaceDemo.Model
{
    public class MDeviceConfig
    {
        public string DeviceName { get; set; }
        public int OpeningTime { get; set; }
        public string DisplayModeContent { get; set; }
        public int DisplayModeType { get; set; }
        public int RecognitionDistance { get; set; }
        public int RecognitionScore { get; set; }
        public string CompanyIntroduction { get; set; }
        public string MultipleFaceDetection { get; set; }
        public string RecognitionRank { get; set; }
        public string RecognitionInterval { get; set; }
        public string Slogan { get; set; }
        public string CustomVoice { get; set; }
        public string VoiceType { get; set; }
        public string WgType { get; set; }
        public string LedOpenTime { get; set; }
        public string LanguageType { get; set; }
    }
}
