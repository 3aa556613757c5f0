/*
 * Wraps one URL string with no format check or default.
 */
namespace AP_FaceDemo.Model
{
    public class MURL
    {
        public string URL { get; set; }
    }
}
