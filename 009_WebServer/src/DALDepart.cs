/*
 * Reads and writes department rows in the TDeptA table through DBSys, returning results as
 * ArrayList or Hashtable records. The read queries share a CASE expression that normalizes the
 * parent column, and they repeat DeptID as id, so callers get a uniform row shape.
 * GetLikeDepartByCondition adds sorting through DBUtil and paging through APPage. SaveDepart
 * chooses between insert and update based on whether an id is present. GetDepartById_D appends a
 * synthetic all-departments entry to its results.
 */
using AcsLanguage;
using System;
using System.Collections;
using System.Linq;

namespace WebServer
{
    public class DALDepart
    {
        public static Hashtable GetLikeDepartByCondition(Hashtable data)
        {
            string key = "";
            if(data.Contains("key"))
            key = data["key"].ToString();

            // Paging takes index and size straight from data, so a missing entry is passed as
            // null, because Hashtable returns null for absent keys.
            APPage page = new APPage("", key, "", "", data["index"], data["size"], null, null, null,null);
            // The default sort is set before data goes to DBUtil.GetsortOrder, which receives this
            // same table.
            data["defaultsort"] = "DeptName";
            // The CASE turns a parent of 0 or null into -1 and keeps any other value, e.g. 0 gives
            // -1, null gives -1 and 7 gives 7.
            string sql = @"select DeptID,DeptName,(case when UpDeptID=0 then -1 else (case when UpDeptID 
                            is null then -1 else UpDeptID end) end) as UpDeptID,DeptID as id from TDeptA ";
            if (!string.IsNullOrEmpty(key))
            {
                // Single quotes in key are doubled so the text stays inside the quoted LIKE
                // pattern, e.g. O'Neil becomes O''Neil.
                sql += " where (DeptName  like  '%" + key.Replace("'", "''") + "%'\n)";
            }
            sql = DBUtil.GetsortOrder(sql, data);
            return DBUtil.GetSelectRs(DBSys.Select(sql, null), page);
        }

        public static ArrayList GetDepartById(string id)
        {
            string sql = @"select DeptID,DeptName,(case when UpDeptID=0 then -1 else (case when 
                    UpDeptID is null then -1 else UpDeptID end) end) as UpDeptID,DeptID as id 
                    from TDeptA ";
            // An empty or null id leaves out the filter, so every department is returned.
            if (!string.IsNullOrEmpty(id))
                sql += " where DeptID = '" + id.Replace("'", "''") + "'";
            ArrayList rs = DBSys.Select(sql, null);
            return rs;
        }

        /// <summary>
        /// 管理中心功能 带全部部门
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ArrayList GetDepartById_D(string id)
        {
            string sql = @"select DeptID,DeptName,(case when UpDeptID=0 then -1 else (case when 
                    UpDeptID is null then -1 else UpDeptID end) end) as UpDeptID,DeptID as id 
                    from TDeptA ";
            if (!string.IsNullOrEmpty(id))
                sql += " where DeptID = '" + id.Replace("'", "''") + "'";
            Hashtable h = new Hashtable();
            h.Add("DeptName", ChangeLang.GetBackstageString("AllDept", "Backstage", ""));
            h.Add("DeptID", "-1");
            ArrayList rs = DBSys.Select(sql, null);
            // The extra entry goes after the query rows, with DeptID "-1" and a name looked up
            // through ChangeLang.
            rs.Add(h);
            return rs;
        }

        public static ArrayList GetDept()
        {
            // Two left self-joins walk up the parent chain. For C under B under A, DeptName1 is C,
            // DeptName2 is B and DeptName3 is A, and a level with no parent comes back null.
            string sql = @"select d1.DeptLevel,d3.DeptName as DeptName3,d2.DeptName as DeptName2,d1.DeptName as DeptName1,
                    d1.DeptID from tdepta d1 left join tdepta d2 on d1.updeptid=d2.deptid left join tdepta d3 
                    on d2.updeptid=d3.deptid";
            ArrayList rs = DBSys.Select(sql, null);
            return rs;
        }

        public static string SaveDepart(Hashtable data)
        {
            int id = 0;
            string sql ="";
            try
            {
                // No id key, or an empty id, means a new row; otherwise the row matching @DeptID
                // is updated.
                if (!data.Contains("id") || string.IsNullOrEmpty(data["id"].ToString()))
                {//新增                   
                    // The trailing select @@IDENTITY makes the batch yield the newly generated
                    // key.
                    sql = @"insert into TDeptA ( DeptName,UpDeptID,DeptLevel) values(@DeptName, @UpDeptID,@DeptLevel) 
                            select @@IDENTITY";
                }
                else
                {//修改
                    
                    sql = @" update TDeptA  set DeptName = @DeptName, UpDeptID = @UpDeptID,DeptLevel=@DeptLevel
                            where DeptID = @DeptID";
                }
                id = DBSys.ExecuteWithid(sql, data)  ;
              
            }
            catch (Exception) { }
            return id.ToString();
        }

        public static void DeleteDepart(Hashtable data)
        {
            string sql = "delete TDeptA where DeptID=@DeptID ";
            DBSys.Execute(sql, data);
        }
      
            
        public static Hashtable  GetDeptByCondition(string Name,int DeptLevel,int upid)
        {
            string sql = @"select DeptID,DeptName,DeptLevel,(case when UpDeptID=0 then -1 else (case when UpDeptID is null
                           then -1 else UpDeptID end) end) as UpDeptID,DeptID as id from TDeptA where DeptID>0 ";
            if (!string.IsNullOrEmpty(Name)) 
                sql += " and DeptName = '"+Name.Replace("'", "''")+"'";
            // upid is only added when positive, so 0 or a negative value matches any parent.
            if (upid>0)
                sql += " and UpDeptID = "+upid.ToString();
            ArrayList rs = DBSys.Select(sql, null);
            // Only the first matching record is returned.
            return DBUtil.GetFirstRec(rs);
        }

    }
}
