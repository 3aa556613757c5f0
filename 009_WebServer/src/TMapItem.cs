/*
 * Base class for items placed on a map. Each instance keeps one item's state in m_data and wraps
 * the database calls that add, edit, delete, share, size and layer the item and its sub-rows.
 * LoadItem fills m_data from a stored row and then calls the LoadItemSub hook, which subclasses
 * override to build their APObject. Most virtual members return empty defaults, so subclasses
 * replace only what they need, such as event dispatch or real-time data. SetOwnerMap must be
 * called before any method that uses map or mediator.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WebServer
{
    public class TMapItem
    {
        protected Mediator mediator;
        protected TMap map;
        /// <summary>
        /// Live state of the item: LoadItem and Edit write it, and subclasses read APObject,
        /// MapString and Items from it.
        /// </summary>
        public RMapObject m_data;
        public string UserMapID = "";

        public TMapItem()
        {
            m_data = new RMapObject();
        }

        public virtual void SetOwnerMap(TMap vMap, Mediator _mediator)
        {
            map = vMap;
            mediator = _mediator;
        }

        public virtual void CheckResultValue()
        {
        }

        public virtual void LoadItem(Hashtable data, int index)
        {
            // Stored columns are copied as strings, with ResultTime falling back to today's date;
            // Value and APObject are reset so LoadItemSub starts counting from zero.
            m_data.UserID = APExternal.ToString(data["UserID"], "");
            m_data.id = APExternal.ToString(data["id"], "");
            m_data.Name = APExternal.ToString(data["Name"], "");
            m_data.Filter = APExternal.ToString(data["Filter"], "");
            m_data.MapType = APExternal.ToString(data["MapType"], "");
            m_data.MapString = APExternal.ToString(data["MapString"], "");
            m_data.Result = APExternal.ToString(data["Result"], "");
            m_data.ResultTime = APExternal.ToDate(data["ResultTime"], DateTime.Today);
            m_data.UpdateStamp = APExternal.ToString(data["UpdateStamp"], "");
            m_data.ShareUser = APExternal.ToString(data["ShareUser"], "");
            m_data.Value = 0;
            m_data.APObject = null;

            // MapString must decode to a Hashtable, because the result is indexed without a null
            // check. BoundaryMode, IsBoundary, BeginValue, link and timeformat are then cached on
            // m_data.
            Hashtable MapString = APExternal.Decode(m_data.MapString) as Hashtable;
            m_data.BoundaryMode = APExternal.ToBoolean(MapString["BoundaryMode"]);
            m_data.IsBoundary = APExternal.ToBoolean(MapString["IsBoundary"]);
            m_data.BeginValue = APExternal.ToInt(MapString["BeginValue"], 0);
            m_data.linkField = APExternal.ToString(MapString["link"], "");
            m_data.timeformat = APExternal.ToString(MapString["timeformat"], "");

            Hashtable filter = APExternal.Decode(m_data.Filter) as Hashtable;
            // Door items get their Name stored as DoorName inside MapString, so the door label
            // travels with the map settings.
            if (m_data.MapType == "door")
            {
                MapString["DoorName"] = m_data.Name;
                m_data.MapString = APJson.Encode(MapString);
            }
            // Filter may be empty or not an object. Only a non-empty Control entry is parsed, as a
            // JSON int array such as [3,7], into intFilterControlID.
            if (filter != null)
            {
                string control = APExternal.ToString(filter["Control"], "");
                if (!string.IsNullOrEmpty(control))
                    m_data.intFilterControlID = APJson.JsonToModel<int[]>(control);
            }
            // Runs last so that overrides see the fully populated m_data.
            LoadItemSub(index);
        }

        protected virtual void LoadItemSub(int index)
        {
            // Each stored sub-row adds one to Value, and Result holds the new count, so three rows
            // after LoadItem's reset give Value 3 and Result "3". Rows are keyed into Items as
            // MapObjID_EventStamp and are skipped when Items is null. Null EventType or Reader
            // convert to 0, and missing times default to now.
            ArrayList subs = DALMapItemSub.GetbyItemId(m_data.id);
            if (subs.Count > 0)
            {
                m_data.Value += subs.Count;
                m_data.Result = m_data.Value.ToString();
                foreach (Hashtable hs in subs)
                {
                    RMapTempObj obj = new RMapTempObj();
                    obj.MapObjID = APExternal.ToString(hs["MapObjID"], "");
                    obj.isAlarm = APExternal.ToBoolean(hs["isAlarm"]);
                    obj.EmpID = APExternal.ToString(hs["EmpID"], "");
                    obj.EventType = Convert.ToByte(hs["EventType"]);
                    obj.EventStamp = APExternal.ToString(hs["EventStamp"], "");
                    obj.EventTime = APExternal.ToDate(hs["EventTime"], DateTime.Now);
                    obj.ControlID = APExternal.ToInt(hs["ControlID"], 0);
                    obj.DoorID = APExternal.ToInt(hs["DoorID"], 0);
                    obj.Reader = Convert.ToByte(hs["Reader"]);
                    obj.Field = APExternal.ToString(hs["Field"], "");
                    obj.ByGroup = APExternal.ToString(hs["ByGroup"], "");
                    obj.Name = APExternal.ToString(hs["Name"], "");
                    obj.SysTime = APExternal.ToDate(hs["SysTime"], DateTime.Now);
                    if (m_data.Items != null)
                        m_data.Items.Add(obj.MapObjID + "_" + obj.EventStamp, obj);
                }
            }
        }

        public virtual void AddItemSub(string userid, string mid, object rows)
        {
        }

        public virtual string Add(string UserId, string mapType, string mapString, string name, object vColumn)
        {
            // An empty id from the insert means nothing was stored, so AddItemSub is skipped and
            // the empty id is returned.
            string id = DALMapItem.Add(UserId, name, mapType, mapString);
            if (id != "")
                AddItemSub(UserId, id, vColumn);
            return id;
        }

        public virtual void Edit(string UserId, string id, object mapType, object mapString, object name, object vColumn, object Data)
        {
            string type = APExternal.ToString(mapType, "");
            string mapStr = APExternal.ToString(mapString, "");
            string itemName = APExternal.ToString(name, "");
            // The database is updated first, then m_data takes the new MapString. As in LoadItem,
            // decoded must be a Hashtable, and EmpListField caches the current sub-rows as JSON.
            DALMapItem.Edit(UserId, id, itemName, type, mapStr);

            Hashtable oldMap = APExternal.ToHashtable(m_data.MapString);
            Hashtable newMap = APExternal.ToHashtable(mapStr);
            m_data.MapString = mapStr;
            Hashtable decoded = APExternal.Decode(mapStr) as Hashtable;
            m_data.BoundaryMode = APExternal.ToBoolean(decoded["BoundaryMode"]);
            m_data.IsBoundary = APExternal.ToBoolean(decoded["IsBoundary"]);
            m_data.EmpListField = APJson.Encode(GetMapItemSub(m_data.id));

            // TagerLock is read from the settings as they were before this edit. When it is set,
            // every controller behind the filter's doors and controls is told to pass only while
            // OutValue exceeds the tracked item count: OutValue 5 with 3 items gives pass true,
            // and OutValue 3 with 3 items gives false.
            bool tagerLock = APExternal.ToBoolean(oldMap["TagerLock"]);
            Hashtable filter;
            if (tagerLock)
            {
                int newOut = APExternal.ToInt(newMap["OutValue"], 0);
                ArrayList ctrls = DBUtil.GetFieldFilter("Control", m_data.Filter);
                ArrayList doors = DBUtil.GetFieldFilter("Door", m_data.Filter);
                ArrayList hardware = DALHardware.GetCtrlsWDoorAControl(doors, ctrls);
                bool pass = newOut > m_data.Items.Count;
                foreach (Hashtable hw in hardware)
                {
                    string serial = APExternal.ToString(hw["Serial"], "");
                    // A failure on one controller is ignored, so the remaining controllers are
                    // still updated.
                    try
                    {
                        mediator.SetPass(serial, 1, 0, pass, 1, "", 0);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            filter = APExternal.Decode(m_data.Filter) as Hashtable;
            if (filter != null)
            {
                string control = APExternal.ToString(filter["Control"], "");
                if (control != "")
                    m_data.intFilterControlID = APJson.JsonToModel<int[]>(control);
            }
            SubitemLoad();
        }

        public virtual void SubitemLoad()
        {
        }

        public virtual void Delete(string id)
        {
            // Sub-rows are removed by the loaded item's id and the item row by the id argument, so
            // both must name the same item; the children go first.
            DALMapItemSub.DeleteByObjId(m_data.id);
            DALMapItem.DeleteById(id);
        }

        public virtual object Clone(TMapItem item)
        {
            // Returns a fresh base item; the argument's state is not copied.
            return new TMapItem();
        }

        public virtual void SetSize(string userid, string id, string MapSize)
        {
            DALMapItem.SetSize(userid, id, MapSize);
        }

        public virtual string SetLayOutLevel(string userid, string id, object Add)
        {
            // The item must exist, since recs[0] is read directly. Add raises or lowers ZIndex by
            // one. A result of zero or less is not saved and "0" is returned, so ZIndex 1 lowered
            // gives 0 and the stored level stays at 1.
            ArrayList recs = DALMapItem.GetMapItemById(id);
            Hashtable rec = (Hashtable)recs[0];
            int zIndex = APExternal.ToInt(rec["ZIndex"], 0);
            if (APExternal.ToBoolean(Add))
                zIndex++;
            else
                zIndex--;
            if (zIndex > 0)
            {
                DALMapItem.SetLayOutLevel(userid, id, zIndex);
                return zIndex.ToString();
            }
            return "0";
        }

        public virtual void ShareToOtherObj(string UserId, string id, object shareUser)
        {
            string share = APExternal.ToString(shareUser, "");
            DALMapItem.ShareToOtherObj(UserId, id, share);
            // The owning map is told about the new share list as well as the database.
            map.UpdateRealShare(id, share);
        }

        public virtual ArrayList GetMapItemSub(string ObjID)
        {
            // Sub-rows come back in stored order and pass through GetItemSub, which subclasses can
            // override to reshape them.
            ArrayList subs = DALMapItemSub.GetbyIdAndOrder(ObjID);
            return GetItemSub(subs);
        }

        /// <summary>
        /// Only writes the database; unlike Edit, it leaves m_data and the controllers untouched.
        /// </summary>
        public virtual void EditItem(string UserId, string id, object mapType, object mapString, object name, object vColumn, object Data)
        {
            string type = APExternal.ToString(mapType, "");
            string mapStr = APExternal.ToString(mapString, "");
            string itemName = APExternal.ToString(name, "");
            DALMapItem.Edit(UserId, id, itemName, type, mapStr);
        }

        public virtual DateTime DeleteItemSub(string ObjID, ref bool isFrmToDay)
        {
            try
            {
                // BeginTime falls back to now when missing. After the sub-rows and Items are
                // cleared, the refresh time is today's midnight when FrmToDay is set and BeginTime
                // otherwise. That time is stored both on m_data and in the database.
                Hashtable MapString = APExternal.ToHashtable(m_data.MapString);
                DateTime beginTime = APExternal.ToDate(MapString["BeginTime"], DateTime.Now);
                isFrmToDay = APExternal.ToBoolean(MapString["FrmToDay"]);
                DALMapItemSub.DeleteByObjId(ObjID);
                m_data.Items.Clear();
                DateTime refreshTime;
                if (isFrmToDay)
                    refreshTime = DateTime.Today;
                else
                    refreshTime = beginTime;
                m_data.ResultTime = refreshTime;
                m_data.Result = m_data.Value.ToString();
                DALMapItem.UpdateRefreshTime(m_data.id, refreshTime);
                return refreshTime;
            }
            catch (MyException)
            {
                // A MyException yields default(DateTime), which equals DateTime.MinValue;
                // isFrmToDay may already have been set by then.
                return default(DateTime);
            }
        }

        public virtual ArrayList GetItemSub(ArrayList data)
        {
            return data;
        }

        public virtual bool OnEmpList(RAcsEvent Data, bool isInit, string guid = null)
        {
            return false;
        }

        public virtual bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            return false;
        }

        public virtual ArrayList GetMapItemSubToList(string UserId)
        {
            ArrayList recs = GetMapItemSub(m_data.id);
            return recs;
        }

        public virtual Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
            string shareUser = APExternal.ToString(rec["ShareUser"], "");
            // The owner check uses APSystem.IsEquals on the raw column; anyone else must appear in
            // ShareUser or gets an empty Hashtable.
            if (!APSystem.IsEquals(rec["UserID"], userid) && !DBUtil.checkIdinShare(userid, shareUser))
                return new Hashtable();
            Hashtable mrec = FillObj(rec, "");
            Hashtable map = APExternal.ToHashtable(rec["MapString"]);
            string Image = APExternal.ToString(rec["Image"], "");
            if (Image != "")
            {
                // The Image column is parsed and re-encoded, then stored under Image inside
                // MapString, so clients find it in the map settings.
                Hashtable img = APExternal.ToHashtable(Image);
                map["Image"] = APExternal.Encode(img);
                mrec["MapString"] = APExternal.Encode(map);
            }
            return mrec;
        }

        public virtual RMapRealData GetRealData()
        {
            if (m_data == null)
                m_data = new RMapObject();
            return new RMapRealData(m_data);
        }

        public virtual void UpdateRealData(ref RMapObject rec)
        {
        }

        protected virtual RMapTempObj GetMapObject(RMapObject datas, string EmpID, string Field)
        {
            // Returns the first tracked item matching both EmpID and Field, or a new empty object
            // when none does, so callers never receive null; datas.Items must not be null.
            IEnumerable<RMapTempObj> found = datas.Items.Values.Where(t => t.EmpID == EmpID && t.Field == Field);
            if (found.Count() > 0)
                return found.First();
            return new RMapTempObj();
        }

        public virtual void UpdateMap(string userid, string id, string Name, string MapType, string MapString)
        {
            map.UpdateMap(userid, id, Name, MapType, MapString);
        }

        public virtual void AddMapItemSub(string userid, string mid, ArrayList rows)
        {
            // All sub-rows are replaced: existing ones are deleted first, so an empty rows list
            // clears the item. _id, Field, Name, Format and css are read from each row.
            DALMapItemSub.DeleteByObjId(mid);
            for (int i = 0, count = rows.Count; i < count; i++)
            {
                Hashtable row = (Hashtable)rows[i];
                string subId = APExternal.ToString(row["_id"], "");
                string field = APExternal.ToString(row["Field"], "");
                string name = APExternal.ToString(row["Name"], "");
                string format = APExternal.ToString(row["Format"], "");
                string css = APExternal.ToString(row["css"], "");
                DALMapItemSub.AddMapItemSub(userid, mid, subId, field, name, format, css);
            }
        }

        public virtual ArrayList GetMapItemByType(string userid, string MapType)
        {
            ArrayList result = new ArrayList();
            // Every item of the type is loaded, and only those owned by or shared with userid are
            // kept, each reduced by FillObj.
            ArrayList recs = DALMapItem.GetMapItemByType(MapType);
            for (int i = 0; i < recs.Count; i++)
            {
                Hashtable rec = (Hashtable)recs[i];
                string owner = APExternal.ToString(rec["UserID"], "");
                string shareUser = APExternal.ToString(rec["ShareUser"], "");
                if (owner == userid || DBUtil.checkIdinShare(userid, shareUser))
                    result.Add(FillObj(rec, MapType));
            }
            return result;
        }

        protected virtual Hashtable FillObj(Hashtable rec, string type = "")
        {
            // Copies a fixed set of columns for the client; UserID and ShareUser are not included.
            Hashtable obj = new Hashtable();
            obj["Filter"] = rec["Filter"];
            obj["Name"] = rec["Name"];
            obj["MapSize"] = rec["MapSize"];
            obj["MapType"] = rec["MapType"];
            obj["MapString"] = rec["MapString"];
            obj["id"] = rec["id"];
            obj["ZIndex"] = rec["ZIndex"];
            obj["Image"] = rec["Image"];
            return obj;
        }

        protected virtual ArrayList GetMapObjCfg(string id)
        {
            try
            {
                // For door items DoorName is set from Name, and a non-empty Image column is merged
                // into MapString. Any exception, including a null MapType, yields an empty list
                // instead.
                ArrayList recs = DALMapItem.GetMapItemById(id);
                if (recs.Count > 0)
                {
                    Hashtable rec = (Hashtable)recs[0];
                    Hashtable MapString = APExternal.ToHashtable(rec["MapString"]);
                    if (rec["MapType"].ToString() == "door")
                    {
                        MapString["DoorName"] = rec["Name"].ToString();
                        rec["MapString"] = APExternal.Encode(MapString);
                    }
                    string Image = APExternal.ToString(rec["Image"], "");
                    if (Image != "")
                    {
                        MapString["Image"] = Image;
                        rec["MapString"] = APExternal.Encode(MapString);
                        recs[0] = rec;
                    }
                }
                return recs;
            }
            catch (Exception)
            {
                return new ArrayList();
            }
        }

        public virtual Hashtable GetMapObj(string id)
        {
            ArrayList recs = GetMapObjCfg(id);
            return DBUtil.GetFirstRec(recs);
        }

        public virtual Hashtable GetMapObj(string id, string type, string userid)
        {
            ArrayList recs = GetMapObjCfg(id);
            return DBUtil.GetFirstRec(recs);
        }

        public virtual void ReCalcEmpList()
        {
        }

        public virtual void ClearEmpList()
        {
        }

        public virtual void ClearEmpList(string empid)
        {
        }
    }
}
