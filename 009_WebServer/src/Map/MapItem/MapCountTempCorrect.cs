/*
 * Keeps a registry of map objects and checks it once a minute from one background task, which the
 * first AddTask starts. For each registered object it looks up a count from
 * EditEmplistSQL.GetMapCount and compares it with the object's Items count. When the two differ,
 * it rebuilds Value, Result and Items from DALMapItemSub. The list dictionary is the shared state
 * and is only touched under its lock; DeleteTask takes an object out of later checks.
 */
using NorleVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer.Map.MapItem
{
    public class MapCountTempCorrect
    {
        /// <summary>
        /// Once set, nothing in this class clears it, so CorrectTask keeps looping and only one
        /// task is ever started.
        /// </summary>
        static bool isSatrt = false;
        /// <summary>
        /// Keyed by RMapObject.id; calling AddTask again with the same id replaces the stored
        /// object.
        /// </summary>
        static Dictionary<string, RMapObject> list = new Dictionary<string, RMapObject>();
        public static void AddTask(RMapObject ro)
        {
            lock (list)
            {
                #region 生命周期
                // The check and the set happen inside the lock, so two first calls racing each
                // other start only one task.
                if (!isSatrt)
                {
                    isSatrt = true;
                    Task.Factory.StartNew(CorrectTask);
                }
                #endregion
                list[ro.id] = ro;
            }
        }

        public static void DeleteTask(string id)
        {
            lock (list)
                if (list.ContainsKey(id))
                    list.Remove(id);
        }

        private static void CorrectTask()
        {
            while (isSatrt)
            {
                // Each check waits 60 seconds first, so the first correction comes one minute
                // after the task starts.
                Thread.Sleep(1000 * 60);
                Correct();
            }
        }

        private static void Correct()
        {
            // The table is expected to have "id" and "number" columns; a null table skips this
            // round.
            var dt = EditEmplistSQL.GetMapCount();
            if (dt == null) { return; }
            RMapObject[] items;
            // The values are copied under the lock, so AddTask and DeleteTask can run while the
            // loop walks the copy.
            lock (list)
                items = list.Values.ToArray();
            foreach (var ro in items)
            {
                // An exception for one object is caught and ignored, so the remaining objects are
                // still checked.
                try
                {
                    var res = from t in dt.AsEnumerable()
                              where t["id"].ToString() == ro.id
                              select t;
                    if (res.Count() > 0)
                    {
                        var ress = res.First();
                        var num = APExternal.ToInt(ress["number"], 0);
                        if (num != ro.Items.Count)
                        {
                            ArrayList List = DALMapItemSub.GetbyItemId(ro.id);
                            // An empty result leaves the object as it is.
                            if (List.Count == 0) { continue; }
                            lock (ro.Items)
                            {
                                // Value becomes the row count plus BeginValue from MapString, with
                                // a missing BeginValue counted as 0. Example: 5 rows and
                                // BeginValue 2 give Value 7 and Result "7".
                                ro.Value= List.Count + APExternal.ToInt(APExternal.ToHashtable(ro.MapString)["BeginValue"], 0);
                                ro.Result = ro.Value.ToString();
                                if (ro.Items != null)
                                {
                                    ro.Items.Clear();
                                }
                                foreach (Hashtable r in List)
                                {
                                    RMapTempObj o = new RMapTempObj();
                                    o.MapObjID = APExternal.ToString(r["MapObjID"], "");
                                    o.isAlarm = APExternal.ToBoolean(r["isAlarm"]);
                                    o.EmpID = APExternal.ToString(r["EmpID"], "");
                                    o.EventType = Convert.ToByte(r["EventType"]);
                                    o.EventStamp = APExternal.ToString(r["EventStamp"], "");
                                    o.EventTime = APExternal.ToDate(r["EventTime"], DateTime.Now);
                                    o.ControlID = APExternal.ToInt(r["ControlID"], 0);
                                    o.DoorID = APExternal.ToInt(r["DoorID"], 0);
                                    o.Reader = Convert.ToByte(r["Reader"]);
                                    o.Field = APExternal.ToString(r["Field"], "");
                                    o.ByGroup = APExternal.ToString(r["ByGroup"], "");
                                    o.Name = APExternal.ToString(r["Name"], "");
                                    o.SysTime = APExternal.ToDate(r["SysTime"], DateTime.Now);
                                    if (ro.Items != null)
                                    {
                                        // Items is rebuilt with the same MapObjID + "_" +
                                        // EventStamp keys that Recalculate uses.
                                        ro.Items.Add(o.MapObjID + "_" + o.EventStamp, o);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
