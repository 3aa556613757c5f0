/*
 * Routes area linkage requests to one shared handler, chosen on the first call from the configured
 * LinkageFireAlarmType. A value of 2 selects CustomizedAreaAlarm2, and any other value selects the
 * base handler.
 */
using AcsSystem;
namespace WebServer.Controller
{
    /// <summary>
    /// 區域聯動處理
    /// </summary>
    public class AreaAlarmHandle
    {
        /// <summary>
        /// Created on the first SendAreaAlarm call and never replaced, so its per-area hold-off
        /// times carry over between calls. A later change to LinkageFireAlarmType takes no effect
        /// while this instance exists.
        /// </summary>
        private static BaseAreaAlarm baseAreaAlarm;
        /// <summary>
        /// 發送區域聯動
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="AreaID"></param>
        public static void SendAreaAlarm(int ControlID, int AreaID)
        {
            if (baseAreaAlarm == null)
            {
                switch (GlobalAPConfig.BaseController.DataModel.LinkageFireAlarmType)
                {
                    case 1:
                        baseAreaAlarm = new BaseAreaAlarm();
                        break;
                    case 2:
                        baseAreaAlarm = new CustomizedAreaAlarm2();
                        break;
                    default:
                        baseAreaAlarm = new BaseAreaAlarm();
                        break;
                }
            }
            if (baseAreaAlarm != null)
            {
                baseAreaAlarm.SendAreaAlarm(ControlID, AreaID);
            }
        }
    }
}
