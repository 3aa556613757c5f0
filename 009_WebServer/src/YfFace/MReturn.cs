/*
 * Generic reply shape with result, success, msg and code fields and a typed data payload.
 */
namespace WebServer.YfFace
{
    public class MReturn<T>
    {

        public int result { get; set; }

        public bool success { get; set; }
        public T data { get; set; }
        public string msg { get; set; }

        public string code { get; set; }
    }
}
