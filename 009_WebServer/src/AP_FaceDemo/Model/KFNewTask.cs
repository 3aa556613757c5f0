/*
 * A task data carrier whose constructor sets TaskID and TaskType to empty strings, while Data and
 * Msg stay null.
 */
namespace AP_FaceDemo.Model
{
    public class KFNewTaskData
    {
        public KFNewTaskData()
        {
            TaskID = "";
            TaskType = "";
        }
        public string TaskID { get; set; }
        public string TaskType { get; set; }
        public string Data { get; set; }
        public string Msg { get; set; }

        
    }
}
