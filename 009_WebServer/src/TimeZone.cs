/*
 * Holds per-door settings and manages door time-zone records. APDoor copies a door's name, address
 * and ID from a data row and keeps its controller and mediator. APTimeZone narrows authorised
 * time-zone items to those the door defines. Its static SaveDoorTZ writes edited door time-zone
 * rows and then redistributes opening hours to each affected controller. The remaining methods
 * read door time-zone rows by record ID or by door ID.
 */
using AcsSystem;
using AcsSystem.APConfigHandle.BaseHandle;
using Logger;
using System;
using System.Collections;
using static WebServer.MemoryTBHandle;
using WebServer.ControllerDistribute;
using System.Net.Sockets;

namespace WebServer
{
    public class APDoor
    {
        private Mediator mediator;
		public string DoorName;
		public DateTime OpenTime;
		public DateTime CloseOutTime;
		public bool DoorAlram2Long;
		public bool PassBack;
		public Int16 AlarmMast;
		public DateTime AlarmTime;
		public bool isKQ;
		public int MCardsOpen;
		public int MCardsOpenInOut;
        public string DoorID;
        public string DoorAddress;
       
        
        private APControl owner;    //控制器
        /// <summary>
        /// Only the name, address and ID are taken from data; the other public fields keep their
        /// default values here.
        /// </summary>
        public APDoor(APControl control, Hashtable data, Mediator mediator)
            { 
            this.mediator = mediator;
            owner = control;
            DoorName = APExternal.ToString(data["DoorName"], "");
            DoorAddress = APExternal.ToString(data["DoorAddress"], "");
            DoorID = APExternal.ToString(data["DoorID"], "");
        }  
    }

    public class APTimeZone
    {
        private Mediator mediator;
        public APTimeZone(Hashtable data, Mediator mediator) { this.mediator = mediator; }
     

        /// <summary>
        /// 根据门的上的门开放时间清理信息
        /// </summary>
        /// <param name="DoorID"></param>
        /// <param name="dataAll"></param>
        /// <returns></returns>
        public ArrayList ClearAcsTZList(string DoorID, ArrayList dataAll)
        {
            //查询门内数据
            ArrayList arrayList = DBUtil.FilterDual(dataAll, "DoorIndex", "TzItem");
            //查询门内时段信息数据
            ArrayList DoorTime = DALHardware.SelectDoorTimes(DoorID);
            // The door's own time rows, not the authorised entries, form the result, so callers
            // get the door's definition of each matching period.
            return SelectTZ(DoorTime, arrayList);
        }

        /// <summary>
        /// 筛选合法的时段信息
        /// </summary>
        /// <param name="Doortimes">门上的时段信息</param>
        /// <param name="Tzs">授权的时段</param>
        /// <returns></returns>
        private ArrayList SelectTZ(ArrayList Doortimes, ArrayList Tzs)
        {
            ArrayList data = new ArrayList();
            //删除错误的时间段           
            for (int j = 0, Jlen = Tzs.Count; j < Jlen; j++)
            {
                Hashtable z = APExternal.ToHashtable(Tzs[j]);
                for (int i = 0, len = Doortimes.Count; i < len; i++)
                {
                    Hashtable temp = APExternal.ToHashtable(Doortimes[i]);
                    // Matching compares string forms, so an Item of 3 and a TzItem of "3" match,
                    // while a null TzItem or Item makes ToString throw. For example, TzItem values
                    // 1 and 3 against door items 1, 2 and 3 return the rows for 1 and then 3. A
                    // TzItem listed twice adds its door row twice.
                    if (z["TzItem"].ToString() == temp["Item"].ToString())
                    {
                        Hashtable hashtable1 = new Hashtable();
                        hashtable1["Item"] = temp["Item"];
                        data.Add(temp);
                    }
                }
            }
            return data;
        }


        public static string SaveDoorTZ(object data)
        {
            string msg = APExternal.ToString(data, "");
            string err = "";
            ArrayList arrayList = APExternal.ToArrayList(msg);
            foreach (Hashtable x in arrayList)
            {
                string id = APExternal.ToString(x["id"], "");
                string c = APExternal.ToString(x["_state"], "");
                // Only rows marked modified or edit with a non-empty id are saved; rows in any
                // other state are skipped.
                if ((c == "modified" || c == "edit") && id != "")
                {
                    try
                    {
                        // The old row is read before the update, so the ControlID used for
                        // redistribution is the one stored before the edit.
                        Hashtable old_row = GetDoorTZ(id);
                        DALHardware.UpdateDoorTZ(x);
                        ControllerAddDistribute.AddControllerOpeningHours(old_row["ControlID"].ToString());
                    }
                    catch (Exception ex)
                    {
                        // A failure does not stop the loop, and only the last error message is
                        // kept. An empty return means every row that was processed succeeded.
                        err = ex.Message;
                    }
                }
            }
            return err;
        }

        private static Hashtable GetDoorTZ(string id)
        {
            Hashtable data1 = new Hashtable();
            data1["ID"] = id;
            ArrayList arrayList = DALHardware.GetDoorTZ(data1);
            // The query is keyed by ID, and the first matching record is returned.
            return DBUtil.GetFirstRec(arrayList);
        }

        public ArrayList GetDoorTZs(string Doorid)
        {
            Hashtable table = new Hashtable();
            table["DoorID"] = Doorid;
            // Filtering only by DoorID returns every time-zone row of that door.
            return DALHardware.GetDoorTZ(table);
        }
        public Hashtable GetDoorTZList(string Doorid)
        {
            ArrayList table = GetDoorTZs(Doorid);
            // The door's rows are passed to DBUtil.GetSelectRs with index 0, and its table is
            // returned.
            return DBUtil.GetSelectRs(table, 0);
        }
    }
}
