/*
 * Loads door time-zone rows, each joined with its door address and with its controller's area and
 * type. The rows are indexed twice: DataList groups them by DoorID, and Data keys single rows by
 * id. GetDoorTZ reads the grouping, and GetDoorOneTZ reads the single-row index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
    {
    public class MemoryTDoorTime : MemoryTask
        {
        /// <summary>
        /// Separate key list for the id index, because DictionaryName already holds DoorID for the
        /// grouping.
        /// </summary>
        List<string> DictionaryName2 = new List<string>();
        public MemoryTDoorTime()
            {
            DictionaryName.Add("DoorID");
            DictionaryName2.Add("id");
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                // itx is Item plus one, TzItem repeats Item, and AccessID is always 0. The inner
                // join on TControl drops time zones whose door or controller is not found.
                string sql = @"select TDoorTime.ControlID, TDoorTime.DoorID,CONVERT(INT,Deleted)AS Deleted, Item, DoorTimeName, FrmTime, ToTime, Week1, Week2,
                   Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,TDoorTime.PassBack, [Month], TDoorTime.[Group],
                   Item+1 as itx,id,t.DoorAddress,Item AS TzItem,t2.AreaID,t2.[Type],0 AS AccessID
                    from TDoorTime LEFT JOIN TDoor t ON t.DoorID=TDoorTime.DoorID JOIN TControl t2 ON t2.ControlID=t.ControlID where 1=1";
                DataTable data = AcsSystem.APSystem.DataSetToDataTable(DBSys.Query(sql));
                CacheLog.SetLog("MemoryTDoorTime:加载数量-" + data.Rows.Count);
                // Both indexes are cleared and then rebuilt from the same table.
                DataList.Clear();
                Data.Clear();
                DictionariesCache.Add(ref DataList, DictionaryName, data, 0);
                DictionariesCache.Add(ref Data, DictionaryName2, data, 0);
            });
            }

        public List<Hashtable> GetDoorTZ(string doorID = "")
            {
            try
                {
                var dh = DictionariesCache.GetData(DataList, "DoorID", doorID, true);
                // A door with no time zones gives an empty list, never null.
                if (dh == null)
                    {
                    dh = new List<Hashtable>();
                    }
                return dh;
                }
            catch (Exception ex)
                {
                return new List<Hashtable>();
                }
            }

        public Hashtable GetDoorOneTZ(string doorTimeID = "")
            {
            try
                {
                // A miss gives null here, while an exception gives an empty Hashtable.
                var dh = DictionariesCache.GetData(Data, "id", doorTimeID, true);

                return dh;
                }
            catch (Exception ex)
                {
                return new Hashtable();
                }
            }
        }
    }
