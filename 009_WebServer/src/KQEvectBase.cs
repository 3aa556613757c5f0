using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 请假/出差单（TKQEvect，EvectType 0=请假 1=出差）的查询、保存、删除和审核。
    /// IsPass：0 待审，1 批准，2 不批准；审核人写入 UserID，审核时间写入 PassDate。
    /// </summary>
    public abstract class KQEvectBase
    {
        protected Mediator mediator;
        /// <summary>
        /// 0 or 1. Every query, update and delete filters on it, so each subclass sees only its own
        /// rows.
        /// </summary>
        private readonly int evectType;

        protected KQEvectBase(Mediator _mediator, int _evectType)
        {
            mediator = _mediator;
            evectType = _evectType;
        }

        /// <summary>
        /// The left join keeps orders whose employee is missing from VEmployee, with null name
        /// fields.
        /// </summary>
        private const string SelectSql = @"select E.GID as id,E.GID,E.EmployeeID,V.EmployeeCode,V.EmployeeName,V.DeptName,V.JobName,
                E.FrmTime,E.ToTime,E.Source,E.isAsKQ,E.IsPass,E.PassDate,E.UserID,E.RegDate
                from VKQEvect E left join VEmployee V on V.EmployeeID=E.EmployeeID where E.EvectType=@EvectType";

        /// <summary>
        /// 分页查询，关键字匹配姓名/工号/事由，返回 {"total","data"}
        /// </summary>
        protected string Search(APPage page)
        {
            Hashtable ht = new Hashtable();
            ht["EvectType"] = evectType;
            string sql = SelectSql;
            if (!string.IsNullOrEmpty(page.Key))
            {
                sql += " and (V.EmployeeName like @Key or V.EmployeeCode like @Key or E.Source like @Key)";
                // The key is wrapped in % for a substring match and passed as a parameter.
                ht["Key"] = "%" + page.Key + "%";
            }
            // With no sort field given, the newest orders come first. This also changes the
            // caller's page object.
            if (string.IsNullOrEmpty(page.Sortfield))
            {
                page.Sortfield = "E.RegDate";
                page.Sortorder = "desc";
            }
            sql = DBUtil.GetsortOrder(sql, page, "E.RegDate");
            return APExternal.Encode(DBUtil.GetSelectRs(DBSys.Select(sql, ht), page));
        }

        /// <summary>
        /// 按单号取记录（ids 逗号分隔，可带引号），返回行列表
        /// </summary>
        protected string Get(string ids)
        {
            ArrayList list = new ArrayList();
            foreach (string gid in SplitIds(ids))
            {
                Hashtable ht = new Hashtable();
                ht["EvectType"] = evectType;
                ht["GID"] = gid;
                // One query runs per id. Unknown ids add nothing.
                list.AddRange(DBSys.Select(SelectSql + " and E.GID=@GID", ht));
            }
            return APExternal.Encode(list);
        }

        /// <summary>
        /// 保存单据：无 id/GID 为新增（待审），有则修改时间与事由（修改后回到待审）。
        /// EmployeeID 可为逗号分隔的多个人员，每人一张单
        /// </summary>
        protected void Save(string json)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            if (data == null) return;
            // GID is preferred over id.
            string gid = APExternal.ToString(data["GID"] ?? data["id"], "");
            Hashtable ht = new Hashtable();
            ht["EvectType"] = evectType;
            // Missing or invalid times become the current time.
            ht["FrmTime"] = APExternal.ToDate(data["FrmTime"], DateTime.Now);
            ht["ToTime"] = APExternal.ToDate(data["ToTime"], DateTime.Now);
            ht["Source"] = APExternal.ToString(data["Source"], "");
            ht["isAsKQ"] = APExternal.ToBoolean(data["isAsKQ"]) ? 1 : 0;
            if (gid != "")
            {
                ht["GID"] = gid;
                // An edit keeps EmployeeID and returns the order to pending (IsPass 0, PassDate
                // and UserID cleared), so it must be reviewed again.
                DBSys.Execute(@"update TKQEvect set FrmTime=@FrmTime,ToTime=@ToTime,Source=@Source,isAsKQ=@isAsKQ,IsPass=0,
                    PassDate=null,UserID=null where GID=@GID and EvectType=@EvectType", ht);
                return;
            }
            // One row per listed employee. For example, "3,5,,7" gives three rows, and a
            // non-numeric entry becomes EmployeeID 0.
            foreach (string emp in APExternal.ToString(data["EmployeeID"], "").Split(','))
            {
                if (emp.Trim() == "") continue;
                // ht is reused, so a new GID is set for each row.
                ht["GID"] = Guid.NewGuid().ToString();
                ht["EmployeeID"] = APExternal.ToInt(emp.Trim(), 0);
                // RegDate comes from the database clock (getdate()), while PassDate in Review uses
                // the application's local time.
                DBSys.Execute(@"insert into TKQEvect (GID,EvectType,EmployeeID,FrmTime,ToTime,Source,isAsKQ,IsPass,RegDate)
                    values(@GID,@EvectType,@EmployeeID,@FrmTime,@ToTime,@Source,@isAsKQ,0,getdate())", ht);
            }
        }

        /// <summary>
        /// 删除单据（ids 逗号分隔）
        /// </summary>
        protected void Remove(string ids)
        {
            foreach (string gid in SplitIds(ids))
            {
                Hashtable ht = new Hashtable();
                ht["GID"] = gid;
                ht["EvectType"] = evectType;
                DBSys.Execute("delete TKQEvect where GID=@GID and EvectType=@EvectType", ht);
            }
        }

        /// <summary>
        /// 审核：pass 1 批准、2 不批准、0 取消审核
        /// </summary>
        protected void Review(string userid, string ids, int pass)
        {
            foreach (string gid in SplitIds(ids))
            {
                Hashtable ht = new Hashtable();
                ht["GID"] = gid;
                ht["EvectType"] = evectType;
                ht["IsPass"] = pass;
                // 0 clears the reviewer and the time. Any other value is stored as given, with the
                // user id (non-numeric gives 0) and the current time.
                if (pass == 0)
                {
                    DBSys.Execute("update TKQEvect set IsPass=0,PassDate=null,UserID=null where GID=@GID and EvectType=@EvectType", ht);
                }
                else
                {
                    ht["UserID"] = APExternal.ToInt(userid, 0);
                    ht["PassDate"] = DateTime.Now;
                    DBSys.Execute("update TKQEvect set IsPass=@IsPass,PassDate=@PassDate,UserID=@UserID where GID=@GID and EvectType=@EvectType", ht);
                }
            }
        }

        private static ArrayList SplitIds(string ids)
        {
            ArrayList ret = new ArrayList();
            foreach (string s in (ids ?? "").Split(','))
            {
                // Spaces, quotes and parentheses are stripped from each end. For example, "'a1',
                // (b2)" gives a1 and b2.
                string id = s.Trim().Trim('\'', '"', '(', ')').Trim();
                if (id != "") ret.Add(id);
            }
            return ret;
        }
    }

    /// <summary>
    /// 请假（休息）申请，TKQEvect.EvectType=0
    /// </summary>
    public class AskRecess : KQEvectBase
    {
        public AskRecess(Mediator _mediator) : base(_mediator, 0) { }

        public string SearchRecess(APPage page) { return Search(page); }
        public void SaveAskRecess(string json) { Save(json); }
        public string SearchAskRecess(string id) { return Get(id); }
        public void RemoveAskRecess(string id) { Remove(id); }
        /// <summary>批准</summary>
        public void ReviewRecess(string Userid, string id) { Review(Userid, id, 1); }
        /// <summary>不批准</summary>
        public void ReviewRecessNG(string Userid, string id) { Review(Userid, id, 2); }
        /// <summary>取消审核</summary>
        public void UnReviewRecess(string Userid, string id) { Review(Userid, id, 0); }
    }

    /// <summary>
    /// 出差申请，TKQEvect.EvectType=1
    /// </summary>
    public class Evect : KQEvectBase
    {
        public Evect(Mediator _mediator) : base(_mediator, 1) { }

        public string GetEvect(APPage page) { return Search(page); }
        public void SaveEvect(string json) { Save(json); }
        public string SearchEvect(string id) { return Get(id); }
        public void RemoveEvect(string id) { Remove(id); }
        /// <summary>批准</summary>
        public void ReviewEvect(string Userid, string id) { Review(Userid, id, 1); }
        /// <summary>取消审核</summary>
        public void UnReviewEvect(string Userid, string id) { Review(Userid, id, 0); }
    }
}
