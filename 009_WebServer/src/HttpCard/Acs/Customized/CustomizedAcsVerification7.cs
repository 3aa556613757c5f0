/*
 * Adds an end check that passes only on exit. On reader 1 it posts the employee code and name as
 * JSON to a local HTTP service on port 6678 and allows the pass only when the reply string is
 * "200". Entries and any other reply are refused with 37.
 */
using System.Collections;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    public class CustomizedAcsVerification7 : BaseCustomizedAcsVerification
    {
        HttpHandle httpHandle = new HttpHandle(null);

        public override bool EndVerification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            if (mHttpControl.Reader == 1)
            {
                //出门才考勤   开锁
                Hashtable hashQueue = new Hashtable();
                hashQueue["EmpCode"] = mEmp.EmployeeCode;
                hashQueue["EmpName"] = mEmp.EmployeeName;
                // ModelToJson turns the Hashtable into the request body. The return value is
                // compared as a string, so only the exact text "200" counts as success.
                string ss = httpHandle.HttpJsonQuest("http://127.0.0.1:6678", AcsSystem.APJson.ModelToJson(hashQueue), "POST");
                if (ss == "200")
                {
                    return true;
                }
            }
            mHttpControl.EventType = 37;
            return false;
        }
    }
}
