/*
 * Polls a table of pending employee changes and pushes them to controllers. Start runs only when
 * IsOpenCacheEmpUpdate.IsOpen is 1; it takes the poll interval from configuration and starts one
 * loop, guarded by IsRun. A row with a positive EmployeeID sends a deletion to controllers and
 * removes the row. Any other row is treated as an EmpID: it is loaded into the in-memory employee
 * cache, removed, and then sent as an addition through the looked-up EmployeeID.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using WebServer.BaseTask.DAL;
using WebServer.ControllerDistribute;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    public class CacheEmpUpdateTask
    {
        static bool IsRun = false;
        static int intervalTime = 5000;
        static DAL_CacheEmpUpdate dal = new DAL_CacheEmpUpdate();

        public static void Start()
        {
            if (GlobalAPConfig.IsOpenCacheEmpUpdate.DataModel.IsOpen == 1)
            {
                if (!IsRun)
                {
                    IsRun = true;
                    intervalTime = GlobalAPConfig.IsOpenCacheEmpUpdate.DataModel.intervalTime;
                    Task.Factory.StartNew(task);
                }
            }
        }
        private static void task()
        {
            while (IsRun)
            {
                try
                {
                    DataTable dataTable = dal.QueryAllCacheEmpUpdate();
                    if (dataTable != null && dataTable.Rows.Count > 0)
                    {
                        // The EmployeeID column is read only when the result has more than one
                        // column; a single-column result always takes the EmpID path.
                        bool IsEmployeeID = dataTable.Columns.Count > 1;
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            int employeeID = 0;
                            if (IsEmployeeID)
                            {
                                employeeID = APExternal.ToInt(dr["EmployeeID"], 0);
                            }
                            // Zero, or a value that is missing or cannot be read as an int, falls
                            // through to the EmpID path.
                            if (employeeID > 0)
                            {
                                ControllerAddDistribute.DeletedEmployeeDistribute(employeeID.ToString());
                                dal.DeleteCacheEmpUpdate(employeeID);
                            }
                            else
                            {
                                string EmpID = APExternal.ToString(dr[0], "");
                                MemoryTBHandle.VEmployee.Add(EmpID);
                                // The row is deleted before the lookup, so if no employee is found
                                // the change is dropped and not retried.
                                dal.DeleteCacheEmpUpdate(EmpID);

                                Hashtable hashtable = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmpID", EmpID, true);
                                if (hashtable != null && hashtable.Count > 0)
                                {
                                    ControllerAddDistribute.AddEmployeeDistribute(APExternal.ToString(hashtable["EmployeeID"], ""));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the rest of this batch; rows not yet deleted are picked up
                    // again on the next poll.
                    TestLog.SetLog("CacheEmpUpdateTask:" + ex.ToString());
                }
                Thread.Sleep(intervalTime);
            }
        }
    }
}
