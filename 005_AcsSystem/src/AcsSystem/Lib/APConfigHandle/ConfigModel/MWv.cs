/*
 * Configuration model holding a single integer flag named VoiceOpen.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MWv
    {
        /// <summary>
        /// 语音面板刷新
        /// </summary>
        public int VoiceOpen { get; set; }
    }
}
