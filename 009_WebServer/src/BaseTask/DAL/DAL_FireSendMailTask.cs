/*
 * Lists enabled employees with code, name, card, department and job, labelling InAndOut 0 as in
 * and 1, null or any other value as out, sorted so in comes first.
 */
using System.Linq;
using WebServer.ExternalData;
using System.Data;

namespace WebServer.BaseTask.DAL
{
	/// <summary>
	/// 在岗人员的数据操作
	/// </summary>
	public class DAL_FireSendMailTask
	{
		/// <summary>
		/// 查询在岗人员信息
		/// </summary>
		/// <returns></returns>
		public DataTable  QueryAllCacheEmpUpdate()
		{
			return DBSys.QueryDataTable("SELECT * FROM (SELECT EmployeeCode,EmployeeName, CardNo,DeptName, JobName,ISNULL(case InAndOut when 0 then 'in' when 1 then 'out' END,'out')  AS InAndOut from VEmployee WHERE EmpEnable=1)a ORDER BY a.InAndOut ASC");
		}
	}
}
