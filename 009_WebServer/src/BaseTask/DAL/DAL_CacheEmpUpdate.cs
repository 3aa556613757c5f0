/*
 * Reads and deletes rows of the CacheEmpUpdate table through DBSys, deleting either by text EmpID
 * or by numeric EmployeeID.
 */
using System;
using WebServer.ExternalData;
using System.Data;

namespace WebServer.BaseTask.DAL
{
	/// <summary>
	/// CacheEmpUpdate表的数据操作
	/// </summary>
	public class DAL_CacheEmpUpdate
	{
		string querySql = "SELECT DISTINCT * FROM CacheEmpUpdate";

		string deleteSql = "DELETE FROM CacheEmpUpdate WHERE EmpID='{0}'";

		string deleteSql2 = "DELETE FROM CacheEmpUpdate WHERE EmployeeID={0}";

		public DataTable QueryAllCacheEmpUpdate()
		{
			return DBSys.QueryDataTable(querySql);
		}

		public void DeleteCacheEmpUpdate(string empID)
		{
			// Single quotes are doubled before formatting; a null id formats as an empty string,
			// giving EmpID=''.
			DBSys.Execute(string.Format(deleteSql, empID == null ? null : empID.Replace("'", "''")));
		}


		/// <summary>
		/// 卡号扩充后
		/// </summary>
		/// <param name="EmployeeID"></param>
		public void DeleteCacheEmpUpdate(int EmployeeID)
		{
			DBSys.Execute(string.Format(deleteSql2, EmployeeID));
		}

	}
}
