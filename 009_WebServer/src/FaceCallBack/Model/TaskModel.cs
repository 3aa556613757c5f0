/*
 * Pairs a callback's raw JSON text with its type tag.
 */
namespace WebServer.FaceCallBack.Model
{
    public class TaskModel
    {
        public string type { get; set; }
        public string json { get; set; }
    }
}
