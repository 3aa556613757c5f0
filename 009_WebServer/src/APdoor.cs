/*
 * Map item for a door. When an item is added or edited, the DoorID in its MapString is looked up
 * in hardware data and the door's DoorAddress and ControlID are stored with it. When an item is
 * read, the Image column and the door's name are folded into MapString. GetRealData reports the
 * map's status for the stored ControlID. GetMapItem returns a record only to its owner or to a
 * user listed in ShareUser.
 */
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebServer
{
    public class APdoor : TMapItem
    {
        /// <summary>
        /// mapString is rewritten only when the door is found; an empty string or an unknown DoorID
        /// is saved as given. Example: DoorID 5 with door 5 found gains DoorAddress and ControlID
        /// from that door before saving.
        /// </summary>
        public override string Add(string UserId, string mapType, string mapString, string name, object vColumn)
        {
            if (!string.IsNullOrEmpty(mapString))
            {
                Hashtable ht = APExternal.ToHashtable(mapString);
                string DoorID = APExternal.ToString(ht["DoorID"], "");
                Hashtable dtDoor = DALHardware.GetDoor(DoorID);
                if (dtDoor.Count > 0)
                {
                    ht["DoorAddress"] = dtDoor["DoorAddress"];
                    ht["ControlID"] = dtDoor["ControlID"];
                    mapString = APExternal.Encode(ht);
                }
            }
            return DALMapItem.Add(UserId, name, mapType, mapString);
        }
        /// <summary>
        /// Same door lookup as Add, done before DALMapItem.Edit; null arguments become empty
        /// strings.
        /// </summary>
        public override void Edit(string UserId, string id, object mapType, object mapString,
            object name, object vColumn, object Data)
        {
            string MapType = APExternal.ToString(mapType, "");
            string MapString = APExternal.ToString(mapString, "");
            string Name = APExternal.ToString(name, "");
            string VColumn = APExternal.ToString(vColumn, "");
            string AData = APExternal.ToString(Data, "");
            if (MapString != "")
            {
                Hashtable ht = APExternal.ToHashtable(MapString);
                string DoorID = APExternal.ToString(ht["DoorID"], "");
                Hashtable dtDoor = DALHardware.GetDoor(DoorID);
                if (dtDoor.Count > 0)
                {
                    ht["DoorAddress"] = dtDoor["DoorAddress"];
                    ht["ControlID"] = dtDoor["ControlID"];
                    MapString = APExternal.Encode(ht);
                }
            }
            DALMapItem.Edit(UserId, id, Name, MapType, MapString);
        }

        public override RMapRealData GetRealData()
        {
            RMapObject rec = new RMapObject();
            rec = this.m_data;
            Hashtable ht = APExternal.ToHashtable(rec.MapString);
            // Status is read for the ControlID saved into MapString when the item was added or
            // edited, not from a new door lookup; rec is m_data itself, so Result is set on the
            // item.
            string ControlID = APExternal.ToString(ht["ControlID"], "");
            rec.Result = map.GetStatusByID(ControlID);
            return new RMapRealData(rec);
        }

        /// <summary>
        /// No row for the id gives an empty hashtable. Otherwise the first row's MapString gains
        /// the Image column when it is not empty and the door's DoorName when the door is found,
        /// being re-encoded after each change.
        /// </summary>
        public override Hashtable GetMapObj(string id)
        {
            ArrayList dt = DALMapItem.GetMapItemById(id);
            if (dt.Count == 0) return new Hashtable();
            Hashtable rec=(Hashtable )dt[0];
            Hashtable ht = APExternal.ToHashtable(rec["MapString"]);
            string s = APExternal.ToString(rec["Image"], "");
            if (s != "")
            {
                ht["Image"] = s;
                rec["MapString"] = APExternal.Encode(ht);
                dt[0] = rec;
            }
            string DoorID = APExternal.ToString(ht["DoorID"], "");
            Hashtable dtDoor = DALHardware.GetDoor(DoorID);
            if (dtDoor.Count > 0)
            {
                ht["DoorName"] = dtDoor["DoorName"];
                rec["MapString"] = APExternal.Encode(ht);
                dt[0] = rec;
            }
            return DBUtil.GetFirstRec(dt);
        }

        public override Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
             string UserID = APExternal.ToString(rec["UserID"], "");
             string ShareUser = APExternal.ToString(rec["ShareUser"], "");

            // Anyone other than the owner or a user accepted by checkIdinShare gets an empty
            // hashtable.
            if (UserID == userid || DBUtil.checkIdinShare(userid, ShareUser))
            {
                Hashtable tp = FillObj(rec, "");
                Hashtable ht = APExternal.ToHashtable(rec["MapString"]);
                string s = APExternal.ToString(rec["Image"], "");
                if (s != "")
                {
                    ht["Image"] = s;
                    tp["MapString"] = APExternal.Encode(ht);
                }
                string DoorID = APExternal.ToString(ht["DoorID"], "");
                Hashtable dtDoor = DALHardware.GetDoor(DoorID);
                if (dtDoor.Count > 0)
                {
                    APControl c= mediator.GetControlByID(APExternal.ToString(dtDoor["ControlID"], ""));
                    // When the door's controller is known and its hardware type implements
                    // ITcpCmd, the controller supplies the name, given the stored name as input;
                    // otherwise the stored DoorName is used.
                    ht["DoorName"] = c == null || !(c.hardwareType is ITcpCmd) ? dtDoor["DoorName"] : ((ITcpCmd)c.hardwareType).GetDoorName(APExternal.ToString(dtDoor["DoorName"], ""), 0);
                    tp["MapString"] = APExternal.Encode(ht);
                }
                return tp;
            }
            else
                return new Hashtable();
        }

    }
}
