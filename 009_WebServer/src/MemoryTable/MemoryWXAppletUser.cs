/*
 * Caches WXAppletUser rows in the base class's Data dictionary under three single-field keys:
 * EmpID, UserID and openid. QueryData loads the whole table on a background task. Add refreshes
 * one employee by dropping their entries and querying the row again. The getters translate between
 * UserID, EmpID and openid, and return an empty string or null on a miss.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 用户小程序微信账号
    /// </summary>
    public class MemoryWXAppletUser : MemoryTask
    {
        /// <summary>
        /// Query template for a single employee; {0} receives the EmpID after quote doubling.
        /// </summary>
        string sql = "SELECT * FROM WXAppletUser WHERE EmpID='{0}'";
        int index = 0;

        public MemoryWXAppletUser() : base()
        {
            // Each name is a key field, so one row can be reached by any of the three.
            DictionaryName.Add("EmpID");
            DictionaryName.Add("UserID");
            DictionaryName.Add("openid");
        }

        public override void QueryData()
        {
            Task.Factory.StartNew(() =>
            {
                load(null);
            });
        }

        /// <summary>
        /// 加个记录
        /// </summary>
        /// <param name="whereID"></param>
        public override void Add(string whereID)
        {
            Task.Factory.StartNew(() =>
            {
                // Stale entries are removed before the requery so a changed or deleted row does
                // not linger; both steps run on a background task, so the refreshed row appears
                // only after Add has returned.
                DeleteOneData(whereID);
                string strSql = string.Format(sql, whereID?.Replace("'", "''"));
                DataTable dt = DBSys.QueryDataTable(strSql);
                DictionariesCache.Add(ref Data, DictionaryName, dt);

            });
        }

        /// <summary>
        ///删除记录
        /// </summary>
        /// <param name="whereID"></param>
        public void DeleteOneData(string whereID)
        {
            // whereID is matched against both the UserID and EmpID fields.
            DictionariesCache.Delete(Data, new List<string>() { "UserID", "EmpID" }, whereID);
        }

        void load(object o)
        {
            try
            {
                // Errors during the full load are logged, not thrown, and Data keeps whatever it
                // already held.
                string strSql = "SELECT * FROM WXAppletUser";
                DataTable dt = DBSys.QueryDataTable(strSql);
                DictionariesCache.Add(ref Data, DictionaryName, dt);
            }
            catch (Exception ex)
            {
                WXLog.SetLog("WXAppletUser:" + ex.ToString());
            }
        }


        /// <summary>
        /// 用UserID取 EmpID
        /// </summary>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public string GetUserIDToEmpID(string UserID)
        {
            try
            {
                // An empty string means no entry, a cache error, or an entry without EmpID.
                Hashtable emp = DictionariesCache.GetData(Data, "UserID", UserID);
                if (emp != null && emp.Count > 0)
                {
                    string val = emp["EmpID"].ToString();
                    return val;
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        public Hashtable GetWXUser(string EmpID)
        {
            try
            {
                // Returns null when nothing is cached or when the lookup fails.
                Hashtable emp = DictionariesCache.GetData(Data, "EmpID", EmpID);
                return emp;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// 用openid取 UserID
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public string GetOpenidToUserID(string openid)
        {
            try
            {
                // An empty string means no entry for this openid, a cache error, or an entry
                // without UserID.
                Hashtable emp = DictionariesCache.GetData(Data, "openid", openid);
                if (emp != null && emp.Count > 0)
                {
                    string val = emp["UserID"].ToString();
                    return val;
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
