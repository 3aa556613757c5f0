/*
 * Ban check run at the end of verification. It builds a Hashtable of name, event time, door name
 * and event name for BaseCustomizedAcsVerification3. Reader 1 swipes are recorded through
 * SetOutEmp and always pass. Other readers are checked with way 2, and a refusal marks the event
 * ReportedResultIllegalOpen.
 */
using AcsSystem;
using System.Collections;
using System.Web;
using WebServer.BaseTask.CustomizedTask;
using WebServer.DAL;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    /// <summary>
    /// 禁止令
    /// </summary>
    public class CustomizedAcsVerification3 : BaseCustomizedAcsVerification
    {
        public CustomizedAcsVerification3() : base()
        {

        }

        public override bool EndVerification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            Hashtable data = new Hashtable();
            data["Name"] = mEmp.EmployeeName;
            data["EventTime"] = mHttpControl.EventTime.ToString(AcsTime.TimeLongFormat);
            data["DoorName"] = MemoryTBHandle.VDoor.GetDoorName(APExternal.ToString(mHttpControl.DoorData["DoorName"], ""), mHttpControl.Reader);
            // EventName receives the employee name, the same value as Name.
            data["EventName"] = mEmp.EmployeeName;

            // Reader 1 maps to way 1; every other reader maps to way 2.
            int way = (mHttpControl.Reader == 1 ? 1 : 2);
            if (way == 1)
            {
                BaseCustomizedAcsVerification3.SetOutEmp(data);
                return true;
            }

            bool flag = BaseCustomizedAcsVerification3.Verification(way, data);
            if (flag == false)
            {
                mHttpControl.EventType = (int)EventType.ReportedResultIllegalOpen;
            }
            return flag;
        }
    }
}
