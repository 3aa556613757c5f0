// Needs the SQL Server stand-in (connection string "SQL"), as test.sh starts it.
using System.Collections;
using WebServer;
using Xunit;

namespace Tests
{
    public class WebServerCacheTests
    {
        /// <summary>
        /// VEmployee: after a reload an employee is found by card number and by employee code;
        /// a card/code nobody has gives an empty row (GetEmployeeByCode) or null (GetEmpCardNo/GetEmpCodeData).
        /// </summary>
        [Fact]
        public void VEmployee_LookupByCardAndCode_AfterReload()
        {
            string empId = "T" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            Hashtable args = new Hashtable();
            args["EmpID"] = empId;
            args["EmployeeCode"] = "C-" + empId;
            args["EmployeeName"] = "Cache Test";
            args["CardNo"] = "987654321";
            Assert.True(DBSys.Execute("insert into TEmployee(EmpID,EmployeeCode,EmployeeName,CardNo,Deleted,EmpEnable) values(@EmpID,@EmployeeCode,@EmployeeName,@CardNo,0,1)", args));
            try
            {
                // The insert goes straight to the database, so the cache must be reloaded before
                // it can find the employee.
                MemoryTBHandle.VEmployee.Reload();

                Hashtable byCard = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", "987654321", true);
                Assert.Equal(empId, APExternal.ToString(byCard["EmpID"], ""));
                Hashtable byCode = MemoryTBHandle.VEmployee.GetEmpCodeData("C-" + empId);
                Assert.NotNull(byCode);
                Assert.Equal("Cache Test", APExternal.ToString(byCode["EmployeeName"], ""));
                Assert.Equal(empId, APExternal.ToString(MemoryTBHandle.VEmployee.GetEmpCardNo("987654321")["EmpID"], ""));

                // a clone is returned: changing it does not change the cache
                byCard["EmployeeName"] = "changed";
                Assert.Equal("Cache Test", APExternal.ToString(MemoryTBHandle.VEmployee.GetEmpDataEmpID(empId)["EmployeeName"], ""));

                // An unknown card gives an empty Hashtable, while an unknown code gives null.
                Assert.Empty(MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", "123", true));
                Assert.Null(MemoryTBHandle.VEmployee.GetEmpCodeData("no-such-code"));
            }
            finally
            {
                DBSys.Execute("delete from TEmployee where EmpID=@EmpID", args);
                // Reload after the delete so the cache drops the row; the check after finally
                // depends on this.
                MemoryTBHandle.VEmployee.Reload();
            }
            Assert.Null(MemoryTBHandle.VEmployee.GetEmpCardNo("987654321"));
        }
    }
}
