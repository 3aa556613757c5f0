/*
 * Handles user accounts for the web server. Login and SingleSignLogin look a user up by trimmed
 * code through DALUser and reject a missing or disabled account; Login also checks the salted
 * PBKDF2 password. LoginOK then records the login and LoginResult turns the outcome into a JSON
 * reply. The code and IP of the last successful login are kept in two instance fields that
 * GetLoginCode and GetLoginComputer read back, so they reflect whichever login ran last on this
 * object. SaveUsers checks each code with CheckUserCode, hashes passwords with HashPassword, and
 * adds, edits or removes rows. Department and area permissions are stored as ID lists where a
 * department ID 0 or an empty list means all, and they are read back as comma strings with "0" for
 * all.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 用户:登录、用户维护、部门/区域/地图权限 (Mediator.GetUser())
    /// </summary>
    public class APUser
    {
        private Mediator mediator;
        /// <summary>
        /// Empty until a login succeeds on this instance; each later successful login overwrites
        /// it.
        /// </summary>
        private string loginCode = "";
        private string loginComputer = "";

        public APUser(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 登录:返回 JSON {error(0 成功,-1 无此用户/停用,-2 密码错误),message,UserID,UserCode,UserName,WebPower,MapID,keep}
        /// </summary>
        public string Login(string UserCode, string UserPassWord, string rIP, bool isLoginKeep = false)
        {
            // A null code becomes "" and surrounding spaces are dropped before the lookup.
            Hashtable user = DALUser.GetUserByCode(APExternal.ToString(UserCode, "").Trim());
            // An Enable column that is null or DBNull counts as enabled; only an explicit false
            // value blocks the login, and a missing user gets the same -1 reply.
            if (user.Count == 0 || (user["Enable"] != null && user["Enable"] != DBNull.Value && !APExternal.ToBoolean(user["Enable"])))
                return LoginResult(-1, "用户不存在", null, isLoginKeep);
            // A stored value that is not a valid 48-byte hash fails here exactly like a wrong
            // password.
            if (!IsPassword(APExternal.ToString(user["Password"], ""), APExternal.ToString(UserPassWord, "")))
                return LoginResult(-2, "密码错误", null, isLoginKeep);
            return LoginOK(user, rIP, isLoginKeep);
        }

        /// <summary>
        /// 密码存为 Base64(16 字节随机盐 + PBKDF2(密码, 盐, 10000 次) 32 字节)
        /// </summary>
        private static string HashPassword(string password, byte[] salt = null)
        {
            // A fresh 16-byte salt is drawn only when a new password is hashed; IsPassword passes
            // the stored salt, so the same password and salt give the same string again.
            if (salt == null)
            {
                salt = new byte[16];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    random.GetBytes(salt);
            }
            // Layout: bytes 0–15 hold the salt and bytes 16–47 the 32-byte PBKDF2 output; 48 bytes
            // encode to a 64-character Base64 string.
            byte[] hash = new byte[48];
            Array.Copy(salt, hash, 16);
            // This Rfc2898DeriveBytes constructor uses HMAC-SHA1 with 10000 iterations; changing
            // either makes every stored hash stop matching.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, 10000))
                Array.Copy(kdf.GetBytes(32), 0, hash, 16, 32);
            return Convert.ToBase64String(hash);
        }

        private static bool IsPassword(string stored, string password)
        {
            byte[] hash;
            // Text that is not Base64, such as a password stored without HashPassword, is treated
            // as a mismatch instead of throwing.
            try { hash = Convert.FromBase64String(stored); }
            catch (FormatException) { return false; }
            if (hash.Length != 48)
                return false;
            byte[] salt = new byte[16];
            Array.Copy(hash, salt, 16);
            // The hash is recomputed with the embedded salt and the whole Base64 string is
            // compared, so the salt and the derived bytes must both match.
            return HashPassword(password, salt) == stored;
        }

        /// <summary>
        /// 单点登录:只凭账号
        /// </summary>
        public string SingleSignLogin(string UserCode)
        {
            // Runs the same lookup and Enable check as Login but skips the password; the recorded
            // computer is "".
            Hashtable user = DALUser.GetUserByCode(APExternal.ToString(UserCode, "").Trim());
            if (user.Count == 0 || (user["Enable"] != null && user["Enable"] != DBNull.Value && !APExternal.ToBoolean(user["Enable"])))
                return LoginResult(-1, "用户不存在", null, false);
            return LoginOK(user, "", false);
        }

        private string LoginOK(Hashtable user, string ip, bool keep)
        {
            loginCode = APExternal.ToString(user["UserCode"], "");
            // A null ip becomes "", so GetLoginComputer never returns null after a login.
            loginComputer = ip ?? "";
            DALUser.SetLoginInfo(APExternal.ToString(user["UserID"], ""), loginComputer);
            return LoginResult(0, "", user, keep);
        }

        private string LoginResult(int error, string message, Hashtable user, bool keep)
        {
            // error, message and keep are always set; the user fields are added only when a user
            // is passed, which happens only on success.
            Hashtable ret = new Hashtable();
            ret["error"] = error;
            ret["message"] = message;
            ret["keep"] = keep;
            if (user != null)
            {
                ret["UserID"] = APExternal.ToString(user["UserID"], "");
                ret["UserCode"] = APExternal.ToString(user["UserCode"], "");
                ret["UserName"] = APExternal.ToString(user["UserName"], "");
                // WebPower and MapID fall back to "0" when the column is empty; MapID is read from
                // the DefaultMapID column.
                ret["WebPower"] = APExternal.ToString(user["WebPower"], "0");
                ret["MapID"] = APExternal.ToString(user["DefaultMapID"], "0");
                ret["UserPin"] = APExternal.ToString(user["UserPin"], "");
            }
            return APExternal.Encode(ret);
        }

        /// <summary>
        /// 最近登录的账号(写日志用)
        /// </summary>
        public string GetLoginCode()
        {
            return loginCode;
        }

        /// <summary>
        /// 最近登录的电脑(IP)
        /// </summary>
        public string GetLoginComputer()
        {
            return loginComputer;
        }

        /// <summary>
        /// 用户列表 {data,total}
        /// </summary>
        public object SearchUsers(APPage page)
        {
            // The DAL returns every match for page.Key; GetSelectRs then cuts out the requested
            // page and reports the full count as total.
            ArrayList list = DALUser.SearchUsers(page.Key);
            return DBUtil.GetSelectRs(list, page);
        }

        /// <summary>
        /// 其它用户(共享对象)
        /// </summary>
        public object SearchOtherUsers(string id)
        {
            return DALUser.SearchOtherUsers(id);
        }

        /// <summary>
        /// 单个用户 JSON(不含密码), 附 Depts/Areas
        /// </summary>
        public string GetUser(object Data)
        {
            string id = APExternal.ToString(Data, "");
            // Data may be a bare id or JSON text; if it decodes to a table, its id key, or else
            // its UserID key, supplies the id.
            Hashtable ht = APExternal.Decode(id) as Hashtable;
            if (ht != null)
                id = APExternal.ToString(ht["id"] ?? ht["UserID"], "");
            Hashtable user = DALUser.GetUserById(id);
            // Depts and Areas are attached only when the user exists, as comma strings where "0"
            // means all.
            if (user.Count > 0)
            {
                user["Depts"] = GetUserDepts(id);
                user["Areas"] = GetUserAreas(id);
            }
            return APExternal.Encode(user);
        }

        /// <summary>
        /// 账号是否可用:"" 可用, 否则提示
        /// </summary>
        public string CheckUserCode(int UserID, string Code)
        {
            // An empty code is rejected before the database is asked whether it is in use.
            if (string.IsNullOrEmpty(Code))
                return "账号不能为空";
            if (DALUser.CodeIsUsed(UserID, Code))
                return "账号已存在";
            return "";
        }

        /// <summary>
        /// 保存用户行(_state: added/modified/removed), 返回 JSON {error,message,ids}
        /// </summary>
        public string SaveUsers(ArrayList rows)
        {
            Hashtable ret = new Hashtable();
            ArrayList ids = new ArrayList();
            string message = "";
            foreach (object o in rows)
            {
                Hashtable row = APExternal.ToHashtable(o);
                // Rows whose _state is removed, remove or delete go to RemoveUsers; any other
                // state is saved.
                string state = APExternal.ToString(row["_state"], "");
                string id = APExternal.ToString(row["UserID"] ?? row["id"], "");
                if (state == "removed" || state == "remove" || state == "delete")
                {
                    RemoveUsers(id);
                    continue;
                }
                Hashtable data = new Hashtable();
                // A missing or non-numeric id becomes 0, which the branch below treats as a new
                // user.
                data["UserID"] = APExternal.ToInt(id, 0);
                data["UserCode"] = APExternal.ToString(row["UserCode"], "").Trim();
                data["UserName"] = APExternal.ToString(row["UserName"], "");
                data["Password"] = APExternal.ToString(row["Password"], "");
                data["WebPower"] = APExternal.ToString(row["WebPower"], "0");
                data["UserPin"] = APExternal.ToString(row["UserPin"], "");
                data["DefaultMapID"] = APExternal.ToInt(row["DefaultMapID"], 0);
                // Enable defaults to 1 when the row has no Enable key, so a new user is enabled
                // unless the row says otherwise.
                data["Enable"] = row["Enable"] == null ? 1 : (APExternal.ToBoolean(row["Enable"]) ? 1 : 0);
                data["Note"] = APExternal.ToString(row["Note"], "");
                // A row with an empty or taken code is skipped while the other rows still save;
                // only the last such message is kept, and it turns error into -1.
                string check = CheckUserCode((int)data["UserID"], (string)data["UserCode"]);
                if (check != "")
                {
                    message = check;
                    continue;
                }
                // A row counts as new when its id is 0 or its state is added or add; its password
                // is always hashed, so an empty password is stored as the hash of "".
                if ((int)data["UserID"] == 0 || state == "added" || state == "add")
                {
                    data["Password"] = HashPassword((string)data["Password"]);
                    string nid = DALUser.AddUser(data);
                    if (nid != "")
                    {
                        // A new user gets the department list {0}, which GetUserDeptArry reads as
                        // all departments.
                        DALUser.SaveUserDept(nid, new ArrayList { 0 });
                        ids.Add(nid);
                    }
                }
                else
                {
                    // On edit only a non-empty password is rehashed; an empty one reaches EditUser
                    // as "".
                    if ((string)data["Password"] != "")
                        data["Password"] = HashPassword((string)data["Password"]);
                    DALUser.EditUser(data);
                    ids.Add(id);
                }
            }
            // ids lists new IDs, only when AddUser returned one, plus edited IDs; removed and
            // skipped rows are not listed.
            ret["error"] = message == "" ? 0 : -1;
            ret["message"] = message;
            ret["ids"] = ids;
            return APExternal.Encode(ret);
        }

        /// <summary>
        /// 删除用户(逗号分隔ID; 1 号管理员不可删)
        /// </summary>
        public string RemoveUsers(object Id)
        {
            string ids = APExternal.ToString(Id, "");
            // Empty pieces from doubled commas are dropped, and ID 1 is passed over, so that
            // account is never removed here.
            foreach (string s in ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string id = s.Trim();
                if (id == "1") continue;
                DALUser.RemoveUser(id);
            }
            return "";
        }

        /// <summary>
        /// 保存用户部门权限(SelAll 为真即全部)
        /// </summary>
        public string SaveUserDept(object UserId, object Data, object SelAll)
        {
            string userid = APExternal.ToString(UserId, "");
            // SelAll true stores the single ID 0 as the all marker; otherwise Data is parsed by
            // ToIdList, reading the DeptID key of table items.
            ArrayList ids = APExternal.ToBoolean(SelAll) ? new ArrayList { 0 } : ToIdList(Data, "DeptID");
            DALUser.SaveUserDept(userid, ids);
            return "";
        }

        /// <summary>
        /// 保存用户区域权限(selAll 为真即全部)
        /// </summary>
        public string UpdateUserArea(object UserId, object Data, object selAll)
        {
            string userid = APExternal.ToString(UserId, "");
            // For areas, selAll stores an empty list, which GetUserAreaArry treats as all areas.
            ArrayList ids = APExternal.ToBoolean(selAll) ? new ArrayList() : ToIdList(Data, "AreaID");
            DALUser.SaveUserArea(userid, ids);
            return "";
        }

        /// <summary>
        /// 保存用户菜单权限(UserPower)
        /// </summary>
        public string SaveUserPower(object UserID, object Data)
        {
            // A string is stored as given; any other value is JSON-encoded first.
            string power = Data is string ? (string)Data : APExternal.Encode(Data);
            DALUser.SetField(APExternal.ToString(UserID, ""), "UserPower", power);
            return "";
        }

        /// <summary>
        /// 修改用户PIN码 (Data 为 PIN 或 {UserPin})
        /// </summary>
        public string UpdateUserPin(object Data, string userid)
        {
            string pin = APExternal.ToString(Data, "");
            // Same input handling as GetUser: JSON text that decodes to a table supplies UserPin,
            // or else Pin.
            Hashtable ht = APExternal.Decode(pin) as Hashtable;
            if (ht != null)
                pin = APExternal.ToString(ht["UserPin"] ?? ht["Pin"], "");
            // Returns "" when SetField reports success and "error" otherwise.
            return DALUser.SetField(userid, "UserPin", pin) ? "" : "error";
        }

        /// <summary>
        /// 区域权限行 {id}; 空列表为全部
        /// </summary>
        public ArrayList GetUserAreaArry(string userid)
        {
            return DALUser.GetAreaIdByUserid(userid);
        }

        /// <summary>
        /// 部门权限行 {id}; 空列表为全部
        /// </summary>
        public ArrayList GetUserDeptArry(string userid)
        {
            ArrayList list = DALUser.GetDeptIdByUserid(userid);
            // A single row with id 0 means all departments, so the whole list is replaced by the
            // empty list that callers read as all.
            foreach (Hashtable rec in list)
                if (APExternal.ToString(rec["id"], "") == "0")
                    return new ArrayList();
            return list;
        }

        /// <summary>
        /// 区域ID串 "1,2"; "0" 为全部
        /// </summary>
        public string GetUserAreas(string id)
        {
            return IdsToStr(GetUserAreaArry(id));
        }

        /// <summary>
        /// 部门ID串 "1,2"; "0" 为全部
        /// </summary>
        public string GetUserDepts(string id)
        {
            return IdsToStr(GetUserDeptArry(id));
        }

        private static string IdsToStr(ArrayList list)
        {
            // Null or empty gives "0"; for example, rows {id:1} and {id:2} give "1,2".
            if (list == null || list.Count == 0)
                return "0";
            ArrayList ids = new ArrayList();
            foreach (Hashtable rec in list)
                ids.Add(APExternal.ToString(rec["id"], ""));
            return string.Join(",", (string[])ids.ToArray(typeof(string)));
        }

        /// <summary>
        /// "1,2" / [1,2] / [{id}] → ID 列表
        /// </summary>
        private static ArrayList ToIdList(object Data, string field)
        {
            ArrayList ids = new ArrayList();
            object v = Data;
            // JSON arrays arrive as text starting with [ and are decoded; other strings stay comma
            // lists.
            if (v is string)
            {
                string s = (string)v;
                v = s.TrimStart().StartsWith("[") ? APExternal.Decode(s) : s;
            }
            if (v is string)
            {
                // For example, " 3, 5," gives [3,5]; a non-numeric piece becomes 0.
                foreach (string s in ((string)v).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    ids.Add(APExternal.ToInt(s.Trim(), 0));
            }
            else if (v is IEnumerable)
            {
                // Each element is either a bare value or a table whose field key, or else id,
                // holds the ID; a decode result that is neither a string nor enumerable leaves the
                // list empty.
                foreach (object o in (IEnumerable)v)
                {
                    Hashtable h = o as Hashtable;
                    ids.Add(h == null ? APExternal.ToInt(o, 0) : APExternal.ToInt(h[field] ?? h["id"], 0));
                }
            }
            return ids;
        }
    }
}
