/*
 * Holds one person's counted record for a map object as plain strings: the object and person IDs,
 * the event stamp, event and system times, the label field and a name. It has no logic.
 */
namespace WebServer.Map.MapItem.NewCountLabel.Model
{
    public class MMapCountEmp
    {
        public MMapCountEmp()
        { }
        public string MapObjID
        {
            get;
            set;
        }
        public string EmpID
        {
            get;
            set;
        }
        public string EventStamp
        {
            get;
            set;
        }
        public string EventTime
        {
            get;
            set;
        }
        public string SysTime
        {
            get;
            set;
        }
        public string Field
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }

    }
}
