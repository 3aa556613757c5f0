/*
 * Keeps the non-deleted rows of VEmployee in memory as Hashtables and finds them by several
 * columns. Each row is stored once per index column, under a key made of the column name, an
 * underscore and the value (for example EmployeeID_12 and CardNo_8800). All of a row's keys point
 * at the same Hashtable, so a change to the row is visible through every key. Reload swaps in a
 * freshly built dictionary. Single-row methods patch the shared dictionary and then re-read the
 * row through LoadOne. Every read or write of Data here happens under the sync lock. Lookups
 * return copies unless the caller asks for the live row.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 人员视图 VEmployee 缓存（未删除人员），按 EmployeeID/EmpID/CardNo/EmployeeCode/PersonCode/QRCode/pin 查找
    /// </summary>
    public class MemoryVEmployee : MemoryTask
    {
        private readonly object sync = new object();

        public MemoryVEmployee() : base()
        {
            // Only these seven columns are indexed. FindRow matches a column name against them
            // ignoring case, and a lookup by any other column falls back to a linear scan.
            DictionaryName.Add("EmployeeID");//主键
            DictionaryName.Add("EmpID");
            DictionaryName.Add("CardNo");
            DictionaryName.Add("EmployeeCode");
            DictionaryName.Add("PersonCode");
            DictionaryName.Add("QRCode");
            DictionaryName.Add("pin");
            UpdateWhereID = "EmpID";
        }

        #region 加载
        /// <summary>
        /// 后台重新加载全部人员
        /// </summary>
        public override void QueryData()
        {
            // Returns at once and the reload runs on a thread-pool task, so callers see the old
            // data until Reload swaps in the new dictionary.
            Task.Factory.StartNew(() => { Reload(); });
        }

        /// <summary>
        /// 人员导入后重新加载（同步，返回时缓存已是新数据）
        /// </summary>
        public void QueryDataImportEmployee()
        {
            Reload();
        }

        /// <summary>
        /// 从数据库重新加载全部人员
        /// </summary>
        public void Reload()
        {
            try
            {
                // Rows with a null Deleted count as not deleted. The new dictionary is built
                // outside the lock and only the assignment is locked, so readers see either the
                // whole old set or the whole new set, never a half-built one.
                string sql = "select * from VEmployee where isnull(Deleted,0)=0";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                // A null table leaves the current cache untouched instead of emptying it.
                if (data == null)
                    return;
                CacheLog.SetLog("MemoryVEmployee:加载数量-" + data.Rows.Count.ToString());
                Dictionary<string, Hashtable> newData = new Dictionary<string, Hashtable>();
                foreach (Hashtable row in ToRows(data))
                {
                    AddIndex(newData, row);
                }
                lock (sync)
                {
                    Data = newData;
                }
            }
            catch (Exception ex)
            {
                CacheLog.SetLog("MemoryVEmployee-QueryData:" + ex.ToString());
            }
        }

        /// <summary>
        /// 新增或重新读取一个人员（按 EmpID）
        /// </summary>
        public override void Add(string whereID)
        {
            // Add only re-reads by EmpID, so an existing row with that EmpID is replaced rather
            // than duplicated.
            LoadOne("EmpID", whereID);
        }

        /// <summary>
        /// 从缓存中删除人员（按 EmployeeID）
        /// </summary>
        public override void Delete(string whereID, bool isDelete = false)
        {
            lock (sync)
            {
                // RemoveRow drops every key that points at the row, so its CardNo, EmployeeCode
                // and other index entries go with it. An unknown EmployeeID does nothing.
                RemoveRow(FindRow("EmployeeID", whereID));
            }
        }

        /// <summary>
        /// 数据库修改后更新缓存：先按 EmpID，再按 EmployeeID 找到人员后重新读取
        /// </summary>
        public override void Update(string whereID, Hashtable newData)
        {
            Hashtable row;
            lock (sync)
            {
                // Keys in newData may start with @, which is stripped, so @CardNo updates CardNo.
                // Only columns the row already has are overwritten. ReIndex then moves the row to
                // keys that match its changed values, such as a new CardNo.
                row = FindRow("EmpID", whereID) ?? FindRow("EmployeeID", whereID);
                if (row != null && newData != null)
                {
                    foreach (DictionaryEntry de in newData)
                    {
                        string key = APExternal.ToString(de.Key, "").TrimStart('@');
                        if (row.ContainsKey(key))
                            row[key] = de.Value;
                    }
                    ReIndex(row);
                }
            }
            // After the in-memory patch, the row is re-read from the database. If no cached row
            // matched, the EmployeeID from newData is tried, and after that the EmpID passed in.
            if (row != null)
                LoadOne("EmployeeID", APExternal.ToString(row["EmployeeID"], ""));
            else if (newData != null && APExternal.ToString(newData["EmployeeID"], "") != "")
                LoadOne("EmployeeID", APExternal.ToString(newData["EmployeeID"], ""));
            else
                LoadOne("EmpID", whereID);
        }

        /// <summary>
        /// 人员资料修改后重新读取（按 EmpID）
        /// </summary>
        public void UpdateEmp(string EmpID, Hashtable newData)
        {
            // If EmpID is empty and newData is given, the method uses the EmployeeID from newData
            // to patch the row and re-read it. Otherwise it re-reads the row by EmpID alone and
            // ignores newData.
            if (string.IsNullOrEmpty(EmpID) && newData != null)
            {
                string id = APExternal.ToString(newData["EmployeeID"], "");
                lock (sync)
                {
                    Hashtable row = FindRow("EmployeeID", id);
                    if (row != null)
                    {
                        foreach (DictionaryEntry de in newData)
                        {
                            string key = APExternal.ToString(de.Key, "").TrimStart('@');
                            if (row.ContainsKey(key))
                                row[key] = de.Value;
                        }
                        ReIndex(row);
                    }
                }
                LoadOne("EmployeeID", id);
                return;
            }
            LoadOne("EmpID", EmpID);
        }

        /// <summary>
        /// 批量修改一个字段（IDSelect 为逗号分隔的 EmployeeID）
        /// </summary>
        public void BatchUpdate(string IDSelect, string Key, object Value)
        {
            lock (sync)
            {
                // For IDSelect "3, 5,7", each id is trimmed and looked up. Key is set even when
                // the row had no such column, and only the cache changes, not the database.
                foreach (string id in APExternal.ToString(IDSelect, "").Split(','))
                {
                    Hashtable row = FindRow("EmployeeID", id.Trim());
                    if (row != null)
                    {
                        row[Key] = Value;
                        ReIndex(row);
                    }
                }
            }
        }

        /// <summary>
        /// 修改人员权限组
        /// </summary>
        public void EditEmpACS(string EmployeeID, int ACCESSID)
        {
            lock (sync)
            {
                Hashtable row = FindRow("EmployeeID", EmployeeID);
                if (row != null)
                {
                    // The previous ACCESSID is kept in OLDACCESSID. No ReIndex is needed because
                    // ACCESSID is not an index column.
                    row["OLDACCESSID"] = row["ACCESSID"];
                    row["ACCESSID"] = ACCESSID;
                }
            }
        }

        /// <summary>
        /// 修改人员启用状态，返回人员数据（没有时为空表）
        /// </summary>
        public Hashtable EditEmpEnable(string EmpID, int EmpEnable)
        {
            lock (sync)
            {
                Hashtable row = FindRow("EmpID", EmpID);
                if (row == null)
                    return new Hashtable();
                // Stored as a bool that is true only for 1. The returned copy can be changed
                // without touching the cache.
                row["EmpEnable"] = EmpEnable == 1;
                return DictionariesCache.CloneHashtable(row);
            }
        }

        /// <summary>
        /// 保存人员当前刷卡次数（缓存和数据库）
        /// </summary>
        public void SaveEmpTimes(uint EmployeeID, int CardTimesNow)
        {
            // The cache is updated under the lock. The database write happens after the lock is
            // released, and it runs even when no cached row matched.
            lock (sync)
            {
                Hashtable row = FindRow("EmployeeID", EmployeeID.ToString());
                if (row != null)
                    row["CardTimesNow"] = CardTimesNow;
            }
            Hashtable ht = new Hashtable();
            ht["CardTimesNow"] = CardTimesNow;
            ht["EmployeeID"] = (int)EmployeeID;
            DBSys.Execute("update TEmployee set CardTimesNow=@CardTimesNow where EmployeeID=@EmployeeID", ht);
        }

        /// <summary>
        /// 所有人员的当前刷卡次数设为同一值（数据库已清零后调用）
        /// </summary>
        public void SetAllCardTimesNow(int CardTimesNow)
        {
            lock (sync)
            {
                // Only the cache is changed here.
                foreach (Hashtable row in Rows())
                    row["CardTimesNow"] = CardTimesNow;
            }
        }

        /// <summary>
        /// 记录人员最后一次刷卡时间和读头（用于刷卡间隔判断）
        /// </summary>
        public void UpdateCardEventTime(string EmployeeID, int Reader)
        {
            lock (sync)
            {
                Hashtable row = FindRow("EmployeeID", EmployeeID);
                if (row != null)
                {
                    // DateTime.Now is local time, so interval checks against EventTime must also
                    // use local time.
                    row["EventTime"] = DateTime.Now;
                    row["Reader"] = Reader;
                }
            }
        }
        #endregion

        #region 查询
        /// <summary>
        /// 全部人员
        /// </summary>
        public List<Hashtable> GetAllData()
        {
            lock (sync)
            {
                return Rows().Select(t => DictionariesCache.CloneHashtable(t)).ToList();
            }
        }

        /// <summary>
        /// 卡号、工号、姓名、部门、职务、权限组包含关键字的人员
        /// </summary>
        public List<Hashtable> GetAllData(string key)
        {
            string[] cols = { "CardNo", "EmployeeCode", "EmployeeName", "DeptName", "JobName", "AccessName" };
            lock (sync)
            {
                // A row matches on a case-sensitive substring in any of these columns. Null
                // columns count as empty.
                return Rows().Where(t => cols.Any(c => APExternal.ToString(t[c], "").Contains(key)))
                    .Select(t => DictionariesCache.CloneHashtable(t)).ToList();
            }
        }

        /// <summary>
        /// 按 EmpID 查人员（先精确，再模糊），没有时为空列表
        /// </summary>
        public List<Hashtable> GetEmpData(string likeWhere)
        {
            lock (sync)
            {
                // An exact EmpID match returns just that row. An empty argument returns an empty
                // list before GetDataLike is run on the whole dictionary.
                Hashtable row = FindRow("EmpID", likeWhere);
                if (row != null)
                    return new List<Hashtable> { DictionariesCache.CloneHashtable(row) };
                if (string.IsNullOrEmpty(likeWhere))
                    return new List<Hashtable>();
                return DictionariesCache.GetDataLike(Data, "EmpID", likeWhere, true);
            }
        }

        public Hashtable GetEmpDataEmpID(string EmpID)
        {
            return Get("EmpID", EmpID);
        }

        public Hashtable GetEmpDataEmployeeID(string EmployeeID)
        {
            return Get("EmployeeID", EmployeeID);
        }

        public Hashtable GetEmpCodeData(string EmployeeCode)
        {
            return Get("EmployeeCode", EmployeeCode);
        }

        public Hashtable GetEmpPersonCodeData(string PersonCode)
        {
            return Get("PersonCode", PersonCode);
        }

        public Hashtable GetEmpCardNo(string CardNo)
        {
            return Get("CardNo", CardNo);
        }

        /// <summary>
        /// 按卡号查人员，没有时为 null（调用方再查数据库）
        /// </summary>
        public Hashtable GetEmpCardReal(string card)
        {
            // Unlike GetEmployeeByCode, this returns null rather than an empty table when no row
            // matches.
            return Get("CardNo", card);
        }

        /// <summary>
        /// 按任一字段查人员（字段名不分大小写），没有时为空表
        /// </summary>
        public Hashtable GetEmployeeByCode(string keyName, string value, bool isClone = true)
        {
            lock (sync)
            {
                Hashtable row = FindRow(keyName, value);
                if (row == null)
                    return new Hashtable();
                // With isClone false, the live cached row is returned. Changes to it bypass the
                // lock and are not reindexed.
                return isClone ? DictionariesCache.CloneHashtable(row) : row;
            }
        }

        /// <summary>
        /// 直接从数据库按字段查人员（含已删除的），没有时为空表
        /// </summary>
        public Hashtable GetEmployeeByCodeDB(string keyName, string value, bool isClone = true)
        {
            // keyName is concatenated into the SQL, so it is limited to letters, digits and
            // underscore. Ordering by Deleted and then EmployeeID desc puts the lowest Deleted
            // value first and, within it, the newest id. The row found is not added to the cache.
            if (!Regex.IsMatch(keyName ?? "", "^[A-Za-z0-9_]+$"))
                return new Hashtable();
            Hashtable ht = new Hashtable();
            ht["Value"] = value;
            DataTable dt = APSystem.DataSetToDataTable(DBSys.Query("select top 1 * from VEmployee where " + keyName + "=@Value order by Deleted,EmployeeID desc", ht));
            List<Hashtable> rows = ToRows(dt);
            return rows.Count > 0 ? rows[0] : new Hashtable();
        }

        /// <summary>
        /// 使用某权限组的人员
        /// </summary>
        public List<Hashtable> GetEmployeeACCESSID(string ACCESSID)
        {
            lock (sync)
            {
                // ACCESSID is compared as text, so the argument must match its string form, such
                // as "5".
                return Rows().Where(t => APExternal.ToString(t["ACCESSID"], "") == ACCESSID)
                    .Select(t => DictionariesCache.CloneHashtable(t)).ToList();
            }
        }
        #endregion

        #region 内部
        private Hashtable Get(string keyName, string value)
        {
            lock (sync)
            {
                Hashtable row = FindRow(keyName, value);
                return row == null ? null : DictionariesCache.CloneHashtable(row);
            }
        }

        private IEnumerable<Hashtable> Rows()
        {
            // Taking only the EmployeeID_ keys yields each indexed row once instead of once per
            // column. ToList takes a snapshot, so Data can change while the results are walked.
            return Data.Where(t => t.Key.StartsWith("EmployeeID_")).Select(t => t.Value).ToList();
        }

        private Hashtable FindRow(string keyName, string value)
        {
            // Null or empty values never match, so a blank card number cannot pick up an arbitrary
            // row.
            value = APExternal.ToString(value, "");
            if (value == "")
                return null;
            string col = DictionaryName.FirstOrDefault(t => string.Equals(t, keyName, StringComparison.OrdinalIgnoreCase));
            if (col != null)
            {
                Hashtable row;
                return Data.TryGetValue(col + "_" + value, out row) ? row : null;
            }
            // For a column that is not indexed, every row is scanned, matching the column name
            // ignoring case and the value as exact text.
            return Rows().FirstOrDefault(t => t.Keys.Cast<object>().Any(k => string.Equals(k.ToString(), keyName, StringComparison.OrdinalIgnoreCase)
                && APExternal.ToString(t[k], "") == value));
        }

        private void LoadOne(string keyName, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            try
            {
                Hashtable ht = new Hashtable();
                ht["Value"] = value;
                DataTable dt = APSystem.DataSetToDataTable(DBSys.Query("select * from VEmployee where " + keyName + "=@Value", ht));
                List<Hashtable> rows = ToRows(dt);
                lock (sync)
                {
                    // The query runs outside the lock. Here the method removes the row found by
                    // the lookup value and any row with the same EmployeeID, then adds back only
                    // rows not marked Deleted. A row that was deleted or is gone from the database
                    // therefore drops out of the cache.
                    RemoveRow(FindRow(keyName, value));
                    foreach (Hashtable row in rows)
                    {
                        RemoveRow(FindRow("EmployeeID", APExternal.ToString(row["EmployeeID"], "")));
                        if (!APExternal.ToBoolean(row["Deleted"]))
                            AddIndex(Data, row);
                    }
                }
            }
            catch (Exception ex)
            {
                CacheLog.SetLog("MemoryVEmployee-LoadOne:" + ex.ToString());
            }
        }

        private void ReIndex(Hashtable row)
        {
            RemoveRow(row);
            AddIndex(Data, row);
        }

        private void RemoveRow(Hashtable row)
        {
            if (row == null)
                return;
            // Removal is by reference across all keys, which means a full scan of the dictionary.
            foreach (string key in Data.Where(t => t.Value == row).Select(t => t.Key).ToList())
                Data.Remove(key);
        }

        private void AddIndex(Dictionary<string, Hashtable> data, Hashtable row)
        {
            foreach (string col in DictionaryName)
            {
                string value = APExternal.ToString(row[col], "");
                // Empty values and a CardNo of 0 are not indexed, so employees without a card do
                // not all share one CardNo_0 key. If two rows share a value, the first row keeps
                // the key.
                if (value == "" || (col == "CardNo" && value == "0"))
                    continue;
                string key = col + "_" + value;
                if (!data.ContainsKey(key))
                    data[key] = row;
            }
        }

        private static List<Hashtable> ToRows(DataTable dt)
        {
            List<Hashtable> rows = new List<Hashtable>();
            if (dt == null)
                return rows;
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable ht = new Hashtable();
                foreach (DataColumn dc in dt.Columns)
                    ht[dc.ColumnName] = dr[dc] == DBNull.Value ? null : dr[dc];
                rows.Add(ht);
            }
            return rows;
        }
        #endregion
    }
}
