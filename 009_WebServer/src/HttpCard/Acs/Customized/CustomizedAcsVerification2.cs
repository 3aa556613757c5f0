/*
 * Ban-by-shift check. Swipes on reader 1 always pass. For other readers,
 * CustomizedAcsVerification2Task decides from the employee's department name and the controller
 * serial, and a refusal marks the event PunchedOut.
 */
using AcsSystem;
using System.Web;
using WebServer.BaseTask.CustomizedTask;
using WebServer.DAL;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    /// <summary>
    /// 禁班令
    /// </summary>
    public class CustomizedAcsVerification2 : BaseCustomizedAcsVerification
    {
        public CustomizedAcsVerification2() : base()
        {

        }
        public override bool Verification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            if (mHttpControl.Reader == 1)
                return true;
            bool flag = CustomizedAcsVerification2Task.Verification(mEmp.DeptName, mHttpControl.Serial);
            if (flag == false)
            {
                mHttpControl.EventType = (int)EventType.PunchedOut;
            }
            return flag;
        }
    }
}
