/*
 * Builds and runs count queries over TMapCountTemp for four configured map names, and looks up a
 * group's warning map object.
 */
using System;
using System.Data;
using WebServer.ExternalData;

namespace WebServer.BaseTask.DAL
{
	public class DAL_CustomizedAcsVerification2
	{
		private string querySql = "";
		private string querySql2 = "";

		public DAL_CustomizedAcsVerification2(string DeptA, string DeptB, string DeptC, string DeptD)
		{
			// Each subquery counts TMapCountTemp rows whose MapObjID belongs to a TUserMap entry
			// with that name, and tags itself with the constant id 1, so the joins always yield
			// one row. The columns are DeptA then DeptB here, and all four in querySql2.
			querySql = "SELECT a.wx, b.zy\r\n" +
				"  FROM(SELECT COUNT(mapobjid) AS wx,1 AS id FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptA) + "'))a\r\n" +
				"JOIN(SELECT COUNT(mapobjid) AS zy,1 AS id  FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptB) + "'))b on a.id=b.id";
			querySql2 = "SELECT a.wx, b.zy, c.gl, d.fk\r\n" +
			"  FROM(SELECT COUNT(mapobjid) AS wx,1 AS id FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptA) + "'))a\r\n" +
			"JOIN(SELECT COUNT(mapobjid) AS zy,1 AS id  FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptB) + "'))b on a.id=b.id\r\n" +
			"JOIN(SELECT COUNT(mapobjid) AS gl,1 AS id  FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptC) + "'))c on a.id=c.id\r\n" +
			"JOIN(SELECT COUNT(mapobjid) AS fk,1 AS id  FROM TMapCountTemp WHERE MapObjID IN(SELECT id FROM TUserMap WHERE [Name]= '" + EscapeSql(DeptD) + "'))d on a.id=d.id";
		}

		private static string EscapeSql(string value)
		{
			// Null becomes empty and single quotes are doubled, so names can sit inside quoted
			// literals.
			return value == null ? "" : value.Replace("'", "''");
		}

		public DataTable QueryMapCount()
		{
			return DBSys.QueryDataTable(querySql);
		}

		public DataTable QueryMapCount2()
		{
			return DBSys.QueryDataTable(querySql2);
		}

		/// <summary>
		/// 查询超员预警的MapObjID
		/// </summary>
		/// <param name="strGroups"></param>
		/// <returns></returns>
		public string QueryOverloadWarningMapObjID(string strGroups)
		{
			// Matches the quoted group value, so group 1 looks for "Groups":"1" and does not match
			// "Groups":"10"; only the first id is returned, or an empty string when none matches.
			string sql="SELECT id FROM TUserMap WHERE [Name]='超员预警' and mapstring like '%\"Groups\":\""+ EscapeSql(strGroups) + "\"%' ";
			DataTable dt= DBSys.QueryDataTable(sql);
			if (dt!=null && dt.Rows.Count>0)
			{
				return dt.Rows[0][0].ToString();
			}
			return "";

		}
	}
}
