/*
 * Loads TACCESS rows (ID, name, ACCESSNot, AcsSrting and UpAccessID) on a separate task. The rows
 * go into the inherited Data dictionary keyed by ACCESSID. Callers can get all rows or one row by
 * ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 电梯权限组
    /// </summary>
    public class MemoryTACCESS : MemoryTask
        {


        public MemoryTACCESS()
            {
            DictionaryName.Add("ACCESSID");//主键

            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() => { load(null); });
            }

        private void load(object o)
            {
            try
                {

                string sql = "SELECT ACCESSID,AccessName,ACCESSNot,AcsSrting,UpAccessID FROM TACCESS";
                DataTable dt = DBSys.QueryDataTable(sql);
                CacheLog.SetLog("MemoryTACCESS:加载数量-" + dt.Rows.Count);
                // Errors while querying or caching are caught and logged below.
                DictionariesCache.Add(ref Data, DictionaryName, dt, 0);



                }
            catch (Exception ex)
                {
                WXLog.SetLog("WXAppletUser:" + ex.ToString());
                }
            }


        public List<Hashtable> GetAllACCESS()
            {
            return Data.Values.ToList();
            }



        public Hashtable GetACCESS(string ACCESSID)
            {
            // Uses the literal "ACCESSID", the same key that DictionaryName[0] holds. A miss gives
            // null.
            Hashtable model = DictionariesCache.GetData(Data, "ACCESSID", ACCESSID, true);
            return model;

            }







        }
    }
