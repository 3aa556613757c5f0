/*
 * Model classes for the user deletion request that EmpOperation.DeleteCardInfo serializes to JSON:
 * a condition wrapping a list of employee numbers.
 */
using System.Collections.Generic;

namespace ACSHKFACE.SDKHandle.Model
{
    public class DeleteCardMode
    {
        public class CUserInfoDelCond
        {
            public CUserInfoDelCondContent UserInfoDelCond { get; set; }
        }
        public class CUserInfoDelCondContent
        {
            public List<CEmployeeNoList> EmployeeNoList { get; set; }
        }
        public class CEmployeeNoList
        {
            public string employeeNo { get; set; }
        }

    }
}
