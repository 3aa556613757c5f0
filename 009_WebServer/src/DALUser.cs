/*
 * Manages web users in TUser and the department, area and map rows tied to each user. Single-user
 * lookups return one Hashtable row, which is empty when nothing matches. List methods return
 * DBSys.Select's ArrayList of Hashtable rows. String user IDs are converted with APExternal.ToInt
 * and a fallback of 0 before use. The Save methods replace a user's department or area list by
 * deleting all of its rows and inserting the new ones; RemoveUser clears the dependent tables
 * before the TUser row.
 */
using System;
using System.Collections;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 用户表 TUser / TUserDept / TUserArea 的数据访问
    /// </summary>
    public class DALUser
    {
        /// <summary>
        /// 按账号取用户(无则空表)
        /// </summary>
        public static Hashtable GetUserByCode(string UserCode)
        {
            // This is the only query in this class that selects Password.
            string sql = "select UserID,UserCode,UserName,Password,WebPower,UserPower,UserPin,DefaultMapID,Enable from TUser where UserCode=@UserCode";
            Hashtable hs = new Hashtable();
            hs["UserCode"] = UserCode;
            ArrayList list = DBSys.Select(sql, hs);
            // An empty Hashtable, not null, signals no match, so callers test for keys; if several
            // rows share the code, only the first is used.
            if (list == null || list.Count == 0)
                return new Hashtable();
            return (Hashtable)list[0];
        }

        /// <summary>
        /// 按ID取用户(无则空表)
        /// </summary>
        public static Hashtable GetUserById(string UserID)
        {
            // UserID is also returned as id, the same key the list methods below expose.
            string sql = "select UserID,UserCode,UserName,WebPower,UserPower,UserPin,DefaultMapID,Enable,LastLoginTime,LastLoginIP,Note,UserID as id from TUser where UserID=@UserID";
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            ArrayList list = DBSys.Select(sql, hs);
            if (list == null || list.Count == 0)
                return new Hashtable();
            return (Hashtable)list[0];
        }

        /// <summary>
        /// 记录登录时间与IP
        /// </summary>
        public static bool SetLoginInfo(string UserID, string ip)
        {
            string sql = "update TUser set LastLoginTime=@LastLoginTime,LastLoginIP=@LastLoginIP where UserID=@UserID";
            Hashtable hs = new Hashtable();
            hs["LastLoginTime"] = DateTime.Now;
            hs["LastLoginIP"] = ip;
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            return DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 用户列表(不含密码)
        /// </summary>
        public static ArrayList SearchUsers(string key)
        {
            // where 1=1 lets the optional condition be appended with "and"; an empty or null key
            // lists every user.
            string sql = "select UserID,UserCode,UserName,WebPower,UserPin,DefaultMapID,Enable,LastLoginTime,LastLoginIP,Note,UserID as id from TUser where 1=1";
            Hashtable hs = new Hashtable();
            if (!string.IsNullOrEmpty(key))
            {
                // @key appears twice but comes from one Hashtable entry; the match is a substring
                // search on either code or name.
                sql += " and (UserCode like '%' + @key + '%' or UserName like '%' + @key + '%')";
                hs["key"] = key;
            }
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 除自己之外的用户(用于共享)
        /// </summary>
        public static ArrayList SearchOtherUsers(string UserID)
        {
            // Lists everyone except the given user, ordered by UserID, with UserID exposed as id.
            string sql = "select UserID as id,UserCode,UserName from TUser where UserID<>@UserID order by UserID";
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 账号是否被其它用户占用
        /// </summary>
        public static bool CodeIsUsed(int UserID, string UserCode)
        {
            // The user's own row is excluded, so saving a user under its current code is not
            // reported as a clash.
            string sql = "select UserID from TUser where UserCode=@UserCode and UserID<>@UserID";
            Hashtable hs = new Hashtable();
            hs["UserCode"] = UserCode;
            hs["UserID"] = UserID;
            return DBSys.Select(sql, hs).Count > 0;
        }

        /// <summary>
        /// 新增用户,返回新UserID
        /// </summary>
        public static string AddUser(Hashtable row)
        {
            string sql = "insert into TUser(UserCode,UserName,Password,WebPower,UserPin,DefaultMapID,Enable,Note) values(@UserCode,@UserName,@Password,@WebPower,@UserPin,@DefaultMapID,@Enable,@Note)";
            // row must hold a value for every @name in the insert; an empty string is returned on
            // failure.
            if (!DBSys.Execute(sql, row))
                return "";
            // The new UserID is read back by UserCode, so the result is the first row carrying
            // that code.
            Hashtable rec = GetUserByCode(APExternal.ToString(row["UserCode"], ""));
            return APExternal.ToString(rec["UserID"], "");
        }

        /// <summary>
        /// 修改用户(密码为空不改)
        /// </summary>
        public static bool EditUser(Hashtable row)
        {
            string sql = "update TUser set UserCode=@UserCode,UserName=@UserName,WebPower=@WebPower,UserPin=@UserPin,DefaultMapID=@DefaultMapID,Enable=@Enable,Note=@Note";
            // A missing or empty Password leaves the stored one unchanged; row must still hold
            // UserID for the where clause.
            if (APExternal.ToString(row["Password"], "") != "")
                sql += ",Password=@Password";
            sql += " where UserID=@UserID";
            return DBSys.Execute(sql, row);
        }

        /// <summary>
        /// 删除用户及其部门/区域/地图权限
        /// </summary>
        public static bool RemoveUser(string UserID)
        {
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            // Dependent rows go first and their results are ignored; only the TUser delete decides
            // the return value.
            DBSys.Execute("delete from TUserDept where UserID=@UserID", hs);
            DBSys.Execute("delete from TUserArea where UserID=@UserID", hs);
            DBSys.Execute("delete from TMapAcs where UserID=@UserID", hs);
            return DBSys.Execute("delete from TUser where UserID=@UserID", hs);
        }

        /// <summary>
        /// 修改用户字段(UserPower/UserPin/Password)
        /// </summary>
        public static bool SetField(string UserID, string Field, string Value)
        {
            // Field is joined into the statement text as a column name, so it must be a TUser
            // column; only the value travels as a parameter.
            string sql = "update TUser set " + Field + "=@Value where UserID=@UserID";
            Hashtable hs = new Hashtable();
            hs["Value"] = Value;
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            return DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 用户管理的部门ID列表, 行为 {id}; DeptID 0 为全部
        /// </summary>
        public static ArrayList GetDeptIdByUserid(string UserID)
        {
            // Aliasing DeptID as id gives the same row shape as the area list below.
            string sql = "select DeptID as id from TUserDept where UserID=@UserID";
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 用户管理的区域ID列表, 行为 {id}; 无记录为全部
        /// </summary>
        public static ArrayList GetAreaIdByUserid(string UserID)
        {
            string sql = "select AreaID as id from TUserArea where UserID=@UserID";
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 重写用户部门(ids 为空或含 0 即全部)
        /// </summary>
        public static bool SaveUserDept(string UserID, ArrayList ids)
        {
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            // The old list is dropped before inserting, so an empty ids leaves no rows; ids must
            // not be null, because foreach over null throws.
            DBSys.Execute("delete from TUserDept where UserID=@UserID", hs);
            bool ok = true;
            foreach (object id in ids)
            {
                Hashtable row = new Hashtable();
                row["UserID"] = hs["UserID"];
                // Each entry is converted with fallback 0, so a value ToInt cannot read is stored
                // as 0, which the department list treats as all.
                row["DeptID"] = APExternal.ToInt(id, 0);
                // Execute comes before && so every insert still runs after an earlier one fails;
                // ok ends false if any insert failed.
                ok = DBSys.Execute("insert into TUserDept(UserID,DeptID) values(@UserID,@DeptID)", row) && ok;
            }
            return ok;
        }

        /// <summary>
        /// 重写用户区域(ids 为空即全部)
        /// </summary>
        public static bool SaveUserArea(string UserID, ArrayList ids)
        {
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToInt(UserID, 0);
            // Same delete-then-insert as SaveUserDept, with the same handling of empty lists and
            // failed inserts.
            DBSys.Execute("delete from TUserArea where UserID=@UserID", hs);
            bool ok = true;
            foreach (object id in ids)
            {
                Hashtable row = new Hashtable();
                row["UserID"] = hs["UserID"];
                row["AreaID"] = APExternal.ToInt(id, 0);
                ok = DBSys.Execute("insert into TUserArea(UserID,AreaID) values(@UserID,@AreaID)", row) && ok;
            }
            return ok;
        }
    }
}
