/*
 * Sends controller alarms to a handler chosen from configuration. LinkageFireAlarmType 2 selects
 * CustomizedAlarm1 and any other value selects BaseCustomizedAlarm. The choice is made on the
 * first call and kept in a static field, so later configuration changes do not switch handlers.
 */
using AcsLanguage;
using AcsSystem;
using System.Timers;
using WebServer.BaseTask.CustomizedTask.Alarm;
using WebServer.CardEventRecord.DAL;
using WebServer.CardEventRecord.Model;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    public class BaseAlarmTask
    {
        static BaseCustomizedAlarm baseCustomizedAlarm;
        public static void AlarmHandle(RController Data, int AlarmType)
        {
            if (baseCustomizedAlarm == null)
            {
                switch (GlobalAPConfig.BaseController.DataModel.LinkageFireAlarmType)
                {
                    case 2:
                        baseCustomizedAlarm = new CustomizedAlarm1();
                        break;
                    default:
                        baseCustomizedAlarm = new BaseCustomizedAlarm();
                        break;
                }
            }
            baseCustomizedAlarm.AlarmHandle(Data, AlarmType);
        }
      
    }

}
