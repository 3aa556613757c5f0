/*
 * Caches EmpStrategy rows by ID and turns each row's JsonData into a list of filters. Each filter
 * ties an address rule or an age rule to a set of controller IDs. QueryData reloads the rows on a
 * separate task and then rebuilds the filter list, so both checks read the filters from the latest
 * completed load. GetIsAddressFilter and GetIsAgeFilter both return false when no filter exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
namespace WebServer.MemoryTable
    {
    public class MemoryEmpStrategy : MemoryTask
        {
        /// <summary>
        /// Filters built by SetEmpStrategyAddressFilter. A strategy is included only if it lists at
        /// least one controller ID and has a non-empty address rule or age rule.
        /// </summary>
        List<MAddressFilter> retData = new List<MAddressFilter>();
        public MemoryEmpStrategy()
            {
            DictionaryName.Add("ID");//主键
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                string sql = "select * from EmpStrategy";
                DataTable data = DBSys.QueryDataTable(sql);
                CacheLog.SetLog("MemoryEmpStrategy:加载数量-" + data.Rows.Count);
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data, 0);

                // Must run after Data is refilled, because it reads the strategies from Data.
                SetEmpStrategyAddressFilter();
            });
            }

        public List<Hashtable> GetAllEmpStrategy(string type)
            {
            return Data.Values.ToList();
            }

        public Hashtable GetOneEmpStrategy(string id)
            {
            try
                {
                var dh = DictionariesCache.GetData(Data, DictionaryName[0], id, true);
                if (dh != null)
                    {
                    // Returns the parsed JsonData of the strategy, not the row itself. A miss, a
                    // missing JsonData or invalid JSON all end in null.
                    var hrow = AcsSystem.APJson.JsonToModel<Hashtable>(dh["JsonData"].ToString());
                    return hrow;
                    }
                }
            catch { }
            return null;
            }


        //判断地址过滤是否有效 
        //controlid  生效设备
        public bool GetIsAddressFilter(string ControllerID, string EmpAddress)
            {
            //未设置
            if (this.retData.Count == 0)
                return false;
            // True when a filter has an address rule, lists this controller as an exact element of
            // its ID array, and the employee address contains the rule as a substring. For
            // example, rule "B1" matches address "B1-203".
            var retHash = this.retData.Where(t => t.AddressFilter != "" && t.ControllerID.Contains(ControllerID) && EmpAddress.Contains(t.AddressFilter)).ToList();
            if (retHash.Count() > 0)
                return true;
            else return false;
            }

        ///获取是否设置了年龄过滤
        ///ControllerID  控制器ID
        ///Birthday 出生日期格式 : 2020-03-13
        public bool GetIsAgeFilter(string ControllerID, string Birthday)
            {
            if (this.retData.Count == 0)
                return false;
            int Age = -1;
            // A birthday that cannot be read falls back to now, which gives an age of 0.
            var dtBirthday = APExternal.ToDate(Birthday, DateTime.Now);
            var dtnow = DateTime.Now;
            // Counts whole years. The year difference drops by one when the birthday has not yet
            // come this year, so a difference of 30 with the birthday next month gives 29.
            Age = dtnow.Year - dtBirthday.Year;
            if (dtnow.Month < dtBirthday.Month || (dtnow.Month == dtBirthday.Month && dtnow.Day < dtBirthday.Day))
                Age--;
            Age = Age < 0 ? 0 : Age;
            // AgeFilter works as a minimum age: the check is true when some filter for this
            // controller has a limit above the computed age. An empty or non-numeric limit becomes
            // 0 and never matches.
            var retHash = this.retData.Where(t => t.ControllerID.Contains(ControllerID) && APExternal.ToInt(t.AgeFilter, 0) > Age).ToList();
            if (retHash.Count() > 0)
                return true;
            else return false;
            }



        //设置地址过滤
        private void SetEmpStrategyAddressFilter()
            {
            try
                {
                // The old filters are cleared first. An exception part way through is swallowed
                // and leaves only the filters added before it.
                this.retData.Clear();
                foreach (var item in Data.Values)
                    {
                    var hrow = AcsSystem.APJson.JsonToModel<Hashtable>(item["JsonData"].ToString());
                    var addressFilter = APExternal.ToString(hrow["AddressFilter"], "");
                    var AgeFilter = APExternal.ToString(hrow["AgeFilter"], "");
                    if (addressFilter != "" || AgeFilter != "")
                        {
                        MAddressFilter m = new MAddressFilter();
                        // The ids value is used only when it arrives as an object array. Any other
                        // shape leaves the strategy out.
                        var rows = hrow["ids"] as Object[];
                        //加
                        if (rows != null && rows.Length > 0)
                            {
                            string[] conid = new string[rows.Length];
                            for (var i = 0; i < rows.Length; i++)
                                {
                                conid[i] = rows[i].ToString();
                                }
                            m.ControllerID = conid;
                            m.AddressFilter = addressFilter;
                            m.AgeFilter = AgeFilter;
                            retData.Add(m);
                            }
                        }
                    }
                }
            catch { }
            }



        /// <summary>
        /// One filter entry: the controller IDs as strings, plus the raw address rule and age rule,
        /// either of which may be empty.
        /// </summary>
        private class MAddressFilter
            {
            /// <summary>
            /// 控制器id
            /// </summary>
            public string[] ControllerID { get; set; }
            /// <summary>
            /// 学号过滤
            /// </summary>
            public string AddressFilter { get; set; }

            /// <summary>
            /// 年龄过滤
            /// </summary>
            public string AgeFilter { get; set; }
            }
        }
    }
