/*
 * Maintains attendance rules in TKQPo and the objects bound to them in TKQRuleBindObject. Saves
 * arrive as JSON and go through one generic Save. Save writes only the whitelisted fields present
 * in the JSON, and the key value decides between update and insert. Removing a rule deletes its
 * bindings first, then the rule, and reports 1 or 0.
 */
using System;
using System.Collections;
using System.Data;

namespace WebServer
{
    /// <summary>
    /// 考勤规则（表 TKQPo）及规则绑定对象（表 TKQRuleBindObject，视图 VTKQRuleBindObject）
    /// </summary>
    public static class DATKQRule
    {
        /// <summary>
        /// Whitelist of columns Save may write for a rule; the key KQPoID is absent, so it never
        /// appears in a SET list or an insert column list.
        /// </summary>
        static readonly string[] RuleFields = { "PoName", "KQObject", "ID", "BeginDate", "EndDate", "CD_MM", "JBCD_MM", "JRCD_MM",
            "EvCanCD", "CDAsKG_MM", "ZT_MM", "JBZT_MM", "JRZT_MM", "EvCanZT", "ZTAsKG_MM", "CanKG", "JBCanKG", "JRCanKG", "NotFullAsKG",
            "EVCanKG", "BeforeAsJB", "AfterAsJB", "NotWTAsJB", "HldAsJB", "EvAsJB", "HldAsWorkDay" };
        /// <summary>
        /// Same role for bindings; TID is likewise absent.
        /// </summary>
        static readonly string[] BindFields = { "KQPoID", "KQObject", "ID", "BeginDate", "EndDate" };

        /// <summary>
        /// 所有考勤规则
        /// </summary>
        public static DataTable QueryTKQRuleList()
        {
            return DBSys.QueryDataTable("SELECT * FROM TKQPo ORDER BY KQPoID");
        }

        /// <summary>
        /// 一条考勤规则，JSON 对象（无则 {}）
        /// </summary>
        public static string QueryTKQRule(string id)
        {
            Hashtable args = new Hashtable();
            args["KQPoID"] = APExternal.ToInt(id, 0);
            // Only the first matching record is encoded as JSON.
            return APExternal.Encode(DBUtil.GetFirstRec(DBSys.Select("SELECT * FROM TKQPo WHERE KQPoID=@KQPoID", args)));
        }

        /// <summary>
        /// 保存考勤规则：有 KQPoID 则修改，否则新增
        /// </summary>
        public static void SaveTKQRule(string json)
        {
            Save(json, "TKQPo", "KQPoID", RuleFields);
        }

        /// <summary>
        /// 删除考勤规则及其绑定
        /// </summary>
        public static int RemoveTKQRule(string id)
        {
            Hashtable args = new Hashtable();
            args["KQPoID"] = APExternal.ToInt(id, 0);
            // Bindings are deleted first and their result is unchecked; the returned 1 or 0
            // reflects only the rule delete.
            DBSys.Execute("DELETE FROM TKQRuleBindObject WHERE KQPoID=@KQPoID", args);
            return DBSys.Execute("DELETE FROM TKQPo WHERE KQPoID=@KQPoID", args) ? 1 : 0;
        }

        /// <summary>
        /// 保存规则绑定对象：有 TID 则修改，否则新增
        /// </summary>
        public static void SaveTKQRuleBindObject(string json)
        {
            Save(json, "TKQRuleBindObject", "TID", BindFields);
        }

        /// <summary>
        /// 删除规则绑定对象
        /// </summary>
        public static int RemoveTKQRuleBindObject(string id)
        {
            Hashtable args = new Hashtable();
            args["TID"] = APExternal.ToInt(id, 0);
            return DBSys.Execute("DELETE FROM TKQRuleBindObject WHERE TID=@TID", args) ? 1 : 0;
        }

        /// <summary>
        /// 按 JSON 中出现的字段新增或修改一行（true/false 存为 1/0）
        /// </summary>
        static void Save(string json, string table, string key, string[] fields)
        {
            // Column names come only from fields, never from the JSON keys, so unknown keys in the
            // JSON are ignored.
            Hashtable ht = APExternal.ToHashtable(json);
            Hashtable args = new Hashtable();
            ArrayList cols = new ArrayList();
            foreach (string f in fields)
            {
                if (!ht.ContainsKey(f)) continue;
                object v = ht[f];
                if (v is bool) v = (bool)v ? 1 : 0;
                // Booleans become 1/0 and empty strings become NULL, except PoName, which keeps
                // "". Example: {"KQPoID":3,"PoName":"","CD_MM":""} gives UPDATE TKQPo SET
                // PoName=@PoName,CD_MM=@CD_MM WHERE KQPoID=@KQPoID, with PoName "" and CD_MM NULL.
                if (v is string && (string)v == "" && f != "PoName") v = DBNull.Value;
                args[f] = v;
                cols.Add(f);
            }
            // With no known fields, nothing is written, not even an empty insert.
            if (cols.Count == 0) return;
            // The key is read with fallback 0; only a positive value updates, and anything else
            // inserts a new row.
            int id = APExternal.ToInt(ht[key], 0);
            string sql;
            if (id > 0)
            {
                ArrayList sets = new ArrayList();
                foreach (string f in cols) sets.Add(f + "=@" + f);
                args[key] = id;
                sql = "UPDATE " + table + " SET " + string.Join(",", (string[])sets.ToArray(typeof(string))) + " WHERE " + key + "=@" + key;
            }
            else
            {
                string[] names = (string[])cols.ToArray(typeof(string));
                sql = "INSERT INTO " + table + "(" + string.Join(",", names) + ") VALUES(@" + string.Join(",@", names) + ")";
            }
            DBSys.Execute(sql, args);
        }
    }
}
