/*
 * Wraps a single SecretKey string with no validation or default.
 */
namespace AP_FaceDemo.Model
{
    public class MSecretKey
    {
        public string SecretKey { get; set; }
    }
}
