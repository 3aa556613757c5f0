/*
 * Response envelope that GetData encodes as JSON. Code is 1 or 0, or the int result of a handler.
 * Message is non-empty only when the request failed. Data holds the returned rows or objects.
 */
namespace UploadEvent
{
    public class InterfaceMessageModel
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
