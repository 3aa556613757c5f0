/*
 * Writes audit entries to the system log. A caption plus a text that lists which fields differ
 * between an old and a new Hashtable is stored through DALSystem.DoSaveLog. By default the user
 * code and computer come from the Mediator's login; SaveSystemLog uses fixed values and one
 * overload takes them from the caller. SaveExceptLog writes only when the debug level is "1".
 * SearchLogs pages TLog rows by date range and keyword.
 */
using System;
using System.Collections;  
using AcsSystem;
using NorleVo;

namespace WebServer
{
    /// <summary>
    /// 系统日志处理类，封装日志数据存储
    /// </summary>
    public class TSysLog
    {
        /// <summary>
        /// Source of the current login code and computer name used by the three-argument SaveLog.
        /// </summary>
        private Mediator mediator;

        public TSysLog(Mediator mediator)
        {
            this.mediator = mediator;
        }
       

        /// <summary>
        /// 保存列表信息
        /// </summary>
        public void SaveLog(string Caption, bool result, ArrayList oldObj, Hashtable newObj)
        {
            string Log = "";
            // Only the first row of the list serves as the old values; a null or empty list counts
            // as having no old values.
            Log = GetChangeField(Caption, List2Hashtable(oldObj), newObj);
            SaveLog(Log, Caption, result);
        }

        public void SaveLog(string Caption, bool result, Hashtable oldObj, Hashtable newObj)
        {
            string Log = "";
            Log = GetChangeField(Caption, oldObj, newObj);
            SaveLog(Log, Caption, result);
         }

        /// <summary>
        /// 保存异常日志
        /// </summary>
        public void SaveExceptLog(string Caption, string Detail)
        {
            // Exceptions are logged only when the debug config's "level" entry is "1"; a missing
            // entry would fail on ToString.
            Hashtable hs = GlobalAPConfig.Debug.GetData();
            if (hs["level"].ToString() == "1")
            SaveLog(Detail, Caption, false);
        }

        public void SaveLog(string Log, string Caption, bool result)
        {
            // Each overload that takes no user or computer arrives here, so those two fields
            // always come from the Mediator.
            string usercode = mediator.GetLoginCode();
            string computer = mediator.GetLoginComputer();

            DALSystem.DoSaveLog(Log, Caption, computer, usercode, result);
        }

        /// <summary>
        /// 保存某个特定功能日志
        /// </summary>
        public void SaveLog(string Log, string Caption, string computer, string usercode, bool result)
        {
            DALSystem.DoSaveLog(Log, Caption, computer, usercode, result);
        }

        public void SaveObjLog(string Caption, bool result, Hashtable OldValue, Hashtable Value)
        {
            string Log = "";
            Log = GetChangeField(Caption, OldValue, Value);
            SaveLog(Log, Caption, result);
        }

        /// <summary>
        /// 取改变的字符串
        /// </summary>
        private string GetChangeField(string caption, Hashtable OldValue, Hashtable Value)
        {
            string Log = "";

            // When only one side exists, every non-empty value on that side is listed as
            // "key:value", cut to 50 characters.
            if (OldValue == null || Value == null)
            {
                if (OldValue == null && Value == null) return "";

                Hashtable hs1 = OldValue;
                if (Value != null) hs1 = Value;
                foreach (DictionaryEntry de in hs1)
                {
                    if (de.Key != null)
                        if (de.Value != null)
                        {
                            string newStr = de.Value.ToString();
                            if (newStr != "")
                            {
                                if (newStr.Length > 50) newStr = newStr.Substring(0, 50);
                                Log = Log + de.Key.ToString() + ":" + newStr + "\n";
                            }
                        }
                }
            }
            else if (OldValue != null && Value != null)
            {
                // Iterates the keys of the smaller table (Value, unless OldValue has fewer). For
                // example, old {Name:A} and new {Name:B, Code:1} give "Name:A => B".
                Hashtable lshashtable = Value;
                if (OldValue.Count < Value.Count)
                {
                    lshashtable = OldValue;
                }

                foreach (object key in lshashtable.Keys)
                {
                    // A key that is null on either side is skipped, so fields that are only added
                    // or only removed never appear in the log.
                    if (Value[key] == null )
                    {
                        continue;
                    }

                    if (OldValue[key] == null)
                    {
                        continue;
                    }

                    string newStr = Value[key].ToString();
                    string oldStr = OldValue[key].ToString();
                    if (newStr != oldStr)
                    {
                        if (newStr.Length > 50) newStr = newStr.Substring(0, 50);
                        if (oldStr.Length > 50) oldStr = oldStr.Substring(0, 50);

                        Log = Log + key.ToString() + ":" + oldStr + " => " + newStr + " \n";

                    }

                }
            }
            // The change text is capped at 180 characters before the caption and " \n\r" are put
            // in front of it.
            if (Log.Length > 180) Log = Log.Substring(0, 180);
            return caption + " \n\r" + Log;
        }


        /// <summary>
        /// 系统操作登陆日志
        /// </summary>
        public void SaveSystemLog(string Caption, string Log, bool result)
        {
            // Fixed identity for actions that have no logged-in user.
            string usercode ="System";
            string computer = ".";
            DALSystem.DoSaveLog(Log, Caption, computer, usercode, result);
        }

        #region 日志查询
        public Hashtable SearchLogs(APPage page, string FrmDate, string ToDate)
        {
            string sql;
            Hashtable hs = new Hashtable();
            hs["FrmDate"] = FrmDate;
            hs["ToDate"] = ToDate;
            if (string.IsNullOrEmpty(page.Key))
            {
                // Both date bounds are inclusive, and the strings go to the database as given.
                sql = "select *, LogID  as id  from TLog where   ((LogDateTime >= @FrmDate ) and (LogDateTime<=  @ToDate )) ";
            }
            else
            {
                sql = "select *, LogID  as id from TLog where  ((LogDateTime >= @FrmDate)and (LogDateTime<= @ToDate))  and ((UserCode like @key) " +
                " or (msg like @key) " +
                "   or (Event like @key) " +
                "   or (Computer like @key) ) ";
                // One wildcard parameter is matched against user code, message, event and
                // computer.
                hs["key"] = "%" + page.Key + "%";
            }
            sql = DBUtil.GetsortOrder(sql, page, "LogDateTime desc");
            ArrayList data = DBSys.Select(sql, hs);
            return DBUtil.GetSelectRs(data, page);
        }
        #endregion
        /// <summary>
        /// Returns the first row of the list, or null when the list is empty or null.
        /// </summary>
        private Hashtable List2Hashtable(ArrayList data)
        {
            if (data != null && data.Count > 0)
                return (Hashtable)data[0];
            else return null;
        }
    }
}
