/*
 * After every other check has passed, this end hook sets the employee's enable flag to 0 in the
 * database through SetEmpEnable and still allows the current pass.
 */
using AcsSystem;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    public class CustomizedAcsVerification6 : BaseCustomizedAcsVerification
    {
        public override bool EndVerification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            DALEmployee.SetEmpEnable(mEmp.EmpID, 0);
            return true;
        }
    }
}
