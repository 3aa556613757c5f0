/*
 * Loads door rows for the configured access types into a shared in-memory table on a background
 * task, then triggers a reload of another cached table. Readers take per-row copies under the same
 * lock that guards the reload.
 */
using AcsSystem;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;

namespace WebServer.MemoryTable
{
    public class MemoryAccessDoorAndTime : MemoryTask
    {
        public MemoryAccessDoorAndTime()
        {
            // Registers AccessID as the key-name list that DictionariesCache.Add receives when
            // rows are loaded.
            DictionaryName.Add("AccessID");
        }
        public override void QueryData()
        {
            // QueryData returns before loading finishes, so readers may still see old or empty
            // Data briefly.
            Task.Factory.StartNew(() =>
            {
                string sql = @"select DoorID,AccessID,Name,AreaID,ControlID,0 as TzItem,0 as STDoor,DoorID as id,-1 as pid , 
                        'door.png' as img from VAccessDoor where (DoorID>0) and Type in(" + DALAccess.AccessType + ")";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                CacheLog.SetLog("MemoryAccessDoorAndTime:加载数量-" + data.Rows.Count.ToString());
                // Clearing and refilling under one lock keeps GetAllDoor from seeing a half-filled
                // table.
                lock (Data)
                {
                    Data.Clear();
                    DictionariesCache.Add(ref Data, DictionaryName, data);
                }
                // Runs after the lock is released, once door rows are in place.
                MemoryTBHandle.VPullEmpControl.QueryData();
            });
        }

        public List<Hashtable> GetAllDoor()
        {
            try
            {
                List<Hashtable> rets = new List<Hashtable>();
                lock (Data)
                {
                    foreach (KeyValuePair<string, Hashtable> kp in Data)
                    {
                        // Hashtable.Clone is a shallow copy, so callers can add or remove keys
                        // without changing the cache.
                        rets.Add(kp.Value.Clone() as Hashtable);
                    }
                }
                return rets;
            }catch (Exception Err)
            {

            }
            // Any exception ends here with an empty list.
            return new List<Hashtable>();
        }
        
    }
}
