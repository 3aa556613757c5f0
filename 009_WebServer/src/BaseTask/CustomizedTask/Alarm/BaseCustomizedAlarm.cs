/*
 * Door-alarm linkage handlers. The base handler only logs the controller serial and the alarm
 * type. The derived handler logs first, then on a background task sends an alarm output to each
 * online controller in the same area.
 */
using System;
using System.Threading.Tasks;

namespace WebServer.BaseTask.CustomizedTask.Alarm
{
    /// <summary>
    /// 门报警联动（默认：只记日志）
    /// </summary>
    public class BaseCustomizedAlarm
    {
        public virtual void AlarmHandle(RController Data, int AlarmType)
        {
            ControllerLog.SetLog("Alarm " + Data.Serial + " type=" + AlarmType);
        }
    }

    /// <summary>
    /// 门报警联动1（LinkageFireAlarmType=2）：同区域的控制器都输出报警
    /// </summary>
    public class CustomizedAlarm1 : BaseCustomizedAlarm
    {
        public override void AlarmHandle(RController Data, int AlarmType)
        {
            base.AlarmHandle(Data, AlarmType);
            // The loop runs on a background task, so AlarmHandle returns before any SetAlarm call
            // is made. Each controller has its own try block, so one failure is logged and the
            // loop moves on to the next.
            Task.Factory.StartNew(() =>
            {
                foreach (APControl c in Mediator.GetMediator().GetAllHardware().Values)
                {
                    try
                    {
                        // The alarming controller is not excluded, so if it is in the hardware
                        // list it also gets the alarm output. Controllers without a hardwareType,
                        // or offline ones, are skipped.
                        if (c.Data.AreaID == Data.AreaID && c.hardwareType != null && c.Status.Online)
                            c.hardwareType.SetAlarm(c.Data, false, false);
                    }
                    catch (Exception e)
                    {
                        ControllerLog.SetLog("CustomizedAlarm1:" + e.Message);
                    }
                }
            });
        }
    }
}
