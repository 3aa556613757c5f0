/*
 * Forwards card and alarm event lookups, by id or by time stamp, to the object returned by
 * ServiceInterface.GetService(). Each untyped argument is passed on unchanged and the service's
 * string is returned.
 */
namespace AcsBS
{
    public class DaEvent
    {
        public string GetCardEvent(object Id)
        {
            return ServiceInterface.GetService().GetCardEvent(Id);
        }

        public string GetCardEventTimeStamp(object TimeStamp)
        {
            return ServiceInterface.GetService().GetCardEventTimeStamp(TimeStamp);
        }

        public string GetAlarmEvent(object Id, object PhotoFileName, object EventTime)
        {
            return ServiceInterface.GetService().GetAlarmEvent(Id, PhotoFileName, EventTime);
        }

        public string GetAlarmEventSaveTimeStamp(object TimeStamp)
        {
            return ServiceInterface.GetService().GetAlarmEventSaveTimeStamp(TimeStamp);
        }
    }
}
