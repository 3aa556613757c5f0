/*
 * Collects controller events into a queue and writes them to TEvent in batches from a background
 * task. Load must run first: it builds the table schema that Add uses for NewRow and starts pTask.
 * Add fills a row, including ESD resistance, result and mode when the event carries ESD values,
 * and enqueues it. pTask drains the queue every three seconds and bulk-copies the rows. Both sides
 * lock the same DataTable, so Add waits while a drain and its copies run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer.DAL
{
    /// <summary>
    /// 采集器事件录入
    /// </summary>
    public class DAEventBatchAdd
    {
        static string tableName = "TEvent";

        /// <summary>
        /// Holds the pending rows created by Add. It is a non-generic Queue guarded by lock(dt) on
        /// both the producer side and the consumer side.
        /// </summary>
        static Queue QuEventList = new Queue();

        /// <summary>
        /// 在线程中批量插入
        /// </summary>
        static DataTable dt;

        /// <summary>
        /// Cache built from the ESDMode table, mapping a TestValue string (four flags joined by
        /// commas) to its Number. It is filled on first use and reloaded whenever it is empty.
        /// </summary>
        static Hashtable DataESDMode = new Hashtable();

        static NewBaseLog ESDModeSetLog = new NewBaseLog("ESDModeSetLog", 2);

        public static void Load()
        {
            // Add fills every column declared here by name, so a new column needs a matching
            // assignment there.
            dt = new DataTable();
            dt.Columns.Add("EmployeeID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("Reader", System.Type.GetType("System.Int32"));
            dt.Columns.Add("EmpID", System.Type.GetType("System.String"));
            dt.Columns.Add("DoorID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ControlID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("EventTime", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("CardNo", System.Type.GetType("System.String"));
            dt.Columns.Add("EventType", System.Type.GetType("System.Int32"));
            dt.Columns.Add("PhotoFileName", System.Type.GetType("System.String"));
            dt.Columns.Add("SaveTimeStamp", System.Type.GetType("System.String"));

            
            dt.Columns.Add("ESDResult", System.Type.GetType("System.String"));       //测试结果
            dt.Columns.Add("ESDMode", System.Type.GetType("System.String"));       //ESD模式
 
            dt.Columns.Add("ESDResistance", System.Type.GetType("System.String")); //ESD阻值

            dt.Columns.Add("Note", System.Type.GetType("System.String"));
            // Add requires Load to have run, since it locks dt and creates rows from it.
            Task.Factory.StartNew(pTask);
        }

        static void pTask()
        {
            DataRow m;
            while (true)
            {
                try
                {
                    lock (dt)
                    {
                    // Rows from the previous pass are cleared only when the queue has items,
                    // before the queue is drained into the same table.
                    if (QuEventList.Count > 0)
                    {
                        dt.Rows.Clear();
                        while (QuEventList.Count > 0)
                        {
                            try
                            {
                                m = QuEventList.Dequeue() as DataRow;
                                if (m != null)
                                {
                                    dt.Rows.Add(m);
                                }
                            }
                            catch (Exception ex)
                            {
                                BaseLog.SetLog(ex.ToString());
                            }
                            // The inner lock is re-entrant on the thread that already holds dt.
                            // Once more than 100 rows are held (at the 101st), they are copied and
                            // cleared. A backlog of 250 rows therefore goes out as 101, 101 and a
                            // final 48.
                            lock (dt)
                            {
                                if (dt.Rows.Count > 100)
                                {
                                    DBSys.SqlBulkCopyByDatatable(tableName, dt);
                                    dt.Rows.Clear();
                                }
                            }
                        }
                        // Copies whatever is left after the queue empties. This can be an empty
                        // table, e.g. when exactly 101 rows were queued and flushed inside the
                        // loop.
                        DBSys.SqlBulkCopyByDatatable(tableName, dt);
                    }
                    }
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog(ex.ToString());
                }
                // A fixed 3000 ms pause follows every pass, including after an error, so a queued
                // event waits up to about three seconds before it is written.
                Thread.Sleep(3000);
            }
        }

        public static void Add(RAcsEvent data, string RealCard)
        {
            lock (dt)
            {
                DataRow dr = dt.NewRow();
                dr["EmployeeID"] = APExternal.ToInt(data.Emp.EmployeeID, 0);
                dr["Reader"] = APExternal.ToInt(data.Reader, 0);
                dr["EmpID"] = data.Emp.EmpID;
                dr["DoorID"] = APExternal.ToInt(data.DoorID, 0);
                dr["ControlID"] = APExternal.ToInt(data.ControlID, 0);
                dr["EventTime"] = data.Datetime;
                dr["CardNo"] = RealCard;
                dr["EventType"] = data.EventType;
                dr["PhotoFileName"] = data.Snapfilename;
                dr["SaveTimeStamp"] = data.SaveTimeStamp;
                dr["ESDResistance"] = "";
                dr["ESDResult"] = "";
                dr["ESDMode"] = "";
                // Note holds HTMP when HTMP is non-empty, otherwise an empty string.
                if (data.HTMP != "")
                {
                    dr["Note"] = data.HTMP;
                }
                else
                {
                    dr["Note"] = "";
                }

                // The ESD columns stay empty unless SetESDValues overwrites them.
                SetESDValues(dr, data.ESDValues);
                try
                {
                    QuEventList.Enqueue(dr);
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog(ex.ToString());
                }
            }
        }
        static void SetESDValues(DataRow rs, APEsd esd)
        {
            if (esd == null)
                return;

            // Only events flagged IsESD produce ESD data. Clearing the flag at the end means the
            // same APEsd object contributes its values to one row only.
            if (!esd.IsESD)
                return;

            Hashtable ht = new Hashtable();
            ht["Hand"] = esd.HandValue;
            ht["DHand"] = esd.DHandValue;
            ht["LeftShoes"] = esd.LeftShoesValue;
            ht["RightShoes"] = esd.RightShoesValue;

            // The resistance values and the pass results are each stored as an encoded Hashtable
            // with the keys Hand, DHand, LeftShoes and RightShoes.
            rs["ESDResistance"] = AcsSystem.APSystem.Encode(ht);

            ht = new Hashtable();
            ht["Hand"] = esd.ResultHand;
            ht["DHand"] = esd.ResultDHand;
            ht["LeftShoes"] = esd.ResultLeftFoot;
            ht["RightShoes"] = esd.ResultRightFoot;

            rs["ESDResult"] = AcsSystem.APSystem.Encode(ht);

            rs["ESDMode"] = GetESDMode(esd.IsHand, esd.IsDHand, esd.IsLeftFoot, esd.IsRightFoot);
            esd.IsESD = false;
        }

        /// <summary>
        /// 获取ESD模式
        /// </summary>
        private static int GetESDMode(int Hand, int DHand, int LeftShoes, int RightShoes)
        {
            try
            {
                if (DataESDMode.Count == 0)
                {
                    DataTable dt4 = GetESDMode();
                    foreach (DataRow dr in dt4.Rows)
                    {
                        DataESDMode[dr["TestValue"].ToString()] = dr["Number"].ToString();
                    }
                }
                // The key joins the four flags in the order Hand, DHand, LeftShoes, RightShoes.
                // For example, flags 1,0,1,1 give "1,0,1,1", which must equal a TestValue in
                // ESDMode.
                string testValue = Hand.ToString() + "," + DHand.ToString() + "," + LeftShoes.ToString() + "," + RightShoes.ToString();
                ESDModeSetLog.SetLog(string.Format("DataESDMode:{0},value:{1}", DataESDMode.Count, testValue), false);
                // A key missing from the cache, or a Number that isn't an integer, throws here.
                // The catch logs it and the method returns 0.
                var m= int.Parse(DataESDMode[testValue].ToString());
                return m;
            }
            catch (Exception ex)
            {
                ESDModeSetLog.SetLog(ex.ToString(), false);

            }
            return 0;
        }

        //获取ESD模式
        private static DataTable GetESDMode()
        {
            // Reads every column of ESDMode, although only TestValue and Number are used by the
            // caller.
            string sql = @"SELECT * FROM ESDMode";
            var data = DBSys.Query(sql).Tables[0];
            return data;
        }
    }
}
