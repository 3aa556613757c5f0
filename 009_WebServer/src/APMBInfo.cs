/*
 * Builds and drives an APWelsaRiaRun object for a map item, taking its Enable, gd, User and
 * Password settings from the item's MapString and its list from the item's sub-item rows.
 * LoadItemSub creates the object, UpdateRealData pushes new settings into it, and AddMapItemSub
 * replaces its configuration list. EventDispatch and both TestMBInfo overloads take the same
 * steps: clear the object, add one entry per labelCount record from the map, then call Send
 * (events) or Start (tests). GetMapItemSubToList merges the stored sub-items with the user's
 * labelCount items into one display list.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebServer
{
    public class APMBInfo : TMapItem
    {
        protected override void LoadItemSub(int index)
        {
            base.LoadItemSub(index);
            // Settings come from the serialized MapString; a missing gd, User or Password key
            // falls back to an empty string.
            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            // The item's sub-item rows, looked up by its id, become the object's starting list.
            ArrayList Labels = DALMapItemSub.GetbyIdAndOrder(m_data.id);
            m_data.APObject = new APWelsaRiaRun(APExternal.ToBoolean(ht["Enable"]),
                APExternal.ToString(ht["gd"], ""), APExternal.ToString(ht["User"], ""),
                APExternal.ToString(ht["Password"], ""), Labels);
        }

        /// <summary>
        /// Only the settings of the existing object are refreshed and its list is kept; a record
        /// without an object is left unchanged.
        /// </summary>
        public override void UpdateRealData(ref RMapObject rec)
        {
            Hashtable ht = APExternal.ToHashtable( rec.MapString);
            APWelsaRiaRun APObject = (APWelsaRiaRun)rec.APObject;
            if (APObject != null)
            {
                APObject.SetInfo(APExternal.ToBoolean(ht["Enable"]), APExternal.ToString(ht["gd"], ""),
                         APExternal.ToString(ht["User"], ""), APExternal.ToString(ht["Password"], ""));
                rec.APObject = APObject;
            }  
        }

        /// <summary>
        /// Builds one list: first an entry (id, Name) for each label, then each TempRec row is
        /// matched by its Field against those ids. A matched entry takes the row's css keys and its
        /// Name as Code; an unmatched row is appended with a new Guid id, empty Name and the row's
        /// Name as Code. Example: labels A and B with rows whose Field is B and C give A, B
        /// carrying a Code, then a new entry for C.
        /// </summary>
        ArrayList MBInfoToOneList(ArrayList TempRec, ArrayList Labels)
        {
            ArrayList tp = new ArrayList();
            int i = 0;
            int ij = Labels.Count;
            for (; i < ij; i++)
            {
                Hashtable t = (Hashtable)Labels[i];
                Hashtable hs = new Hashtable();
                string id1 = APExternal.ToString(t["id"], "");
                string Name = APExternal.ToString(t["Name"], "");
                string UserID = APExternal.ToString(t["UserID"], "");
                hs["id"] = id1;
                hs["Name"] = Name;
                tp.Add(hs);
            }
            int j =0;
            int jj = TempRec.Count;
            while (j < jj)
            {
                Hashtable t1 = (Hashtable)TempRec[j];
                string Field = APExternal.ToString(t1["Field"], "");
                bool isExist = false;
                string csskey = APExternal.ToString(t1["css"], "");
                // The loop stops at the first label whose id matches, so two rows with the same
                // Field both write to that one entry and the later Code wins.
                for(int k=0,k1= tp.Count; k < k1; k++)
                {
                    Hashtable t2 = (Hashtable)tp[k];
                    string id2=APExternal.ToString(t2["id"], "");
                    if(id2 ==Field)
                    { 
                        if (!string.IsNullOrEmpty(csskey))
                        {
                           // Every key of the css hashtable is copied onto the entry; Code is set
                           // afterwards, so it overrides a Code key coming from css.
                           Hashtable csshs= APExternal.ToHashtable(csskey);
                            if (csshs != null)
                            {
                                foreach (DictionaryEntry d in csshs)
                                    t2[d.Key] = d.Value;
                            }
                        }
                       t2["Code"] = APExternal.ToString(t1["Name"], "");
                        tp[k] = t2;
                        isExist = true;
                        break;
                    }
                }
                if (isExist) { }
                else
                {
                    Hashtable hs = new Hashtable();
                    if (!string.IsNullOrEmpty(csskey))
                    {
                        Hashtable csshs = APExternal.ToHashtable(csskey);
                        if (csshs != null)
                        {
                            foreach (DictionaryEntry d in csshs)
                                hs[d.Key] = d.Value;
                        }
                    }
                    // A fresh Guid as id keeps each unmatched row a separate entry.
                    hs["id"] = System.Guid.NewGuid();
                    hs["Name"] = "";
                    hs["Code"] = APExternal.ToString(t1["Name"], "");
                    tp.Add(hs);
                }
                j++; 
            }
            return tp;
        }

        /// <summary>
        /// Runs a test with the object stored on another map item found by id; false when no item
        /// has that id.
        /// </summary>
        public bool TestMBInfo(string id, ref string result)
        {
            int index = 0;
            TMapItem MapItemObj = map.GetItem(id, ref index);
            if (MapItemObj != null)
            {
                APWelsaRiaRun WelsaRiaSms = (APWelsaRiaRun)MapItemObj.m_data.APObject;
                return Start(WelsaRiaSms, ref result);
            }
            return false;
        }

        /// <summary>
        /// Shared by both test overloads: a null object gives false and leaves result untouched,
        /// otherwise the object is refilled and its Start result is returned.
        /// </summary>
        bool Start(APWelsaRiaRun sms, ref string result)
        {
            if (sms == null) return false;
            //遍历
            ArrayList Labels = map.GetRealLabelCoutData();

            sms.Clear();
            for (int i = 0, ji = Labels.Count; i < ji; i++)
            {
                RMapRealData dataItem = (RMapRealData)Labels[i];
                // Records of any other MapType are skipped.
                if (dataItem.MapType == "labelCount")
                {
                    sms.Add(dataItem.id, dataItem.Result, dataItem.Name);
                }
            }
            return sms.Start(ref result);
        }

        /// <summary>
        /// Tests settings passed in directly: a new, enabled object is built from them and the
        /// given list, then run through Start.
        /// </summary>
        public bool TestMBInfo(string gd, string user, string pin, ArrayList list, ref string result)
        {
            APWelsaRiaRun sms = new APWelsaRiaRun(true, gd, user, pin, list);
            return Start(sms, ref result);
        }

        /// <summary>
        /// Once the base class has stored the rows, they are read back by mid and handed to this
        /// item's object as its configuration list.
        /// </summary>
        public override void AddMapItemSub(string userid, string mid, ArrayList rows)
        {
            base.AddMapItemSub(userid, mid, rows);
            ArrayList at = GetMapItemSub(mid);
            UpdateCfg(at);
        }

        void UpdateCfg(ArrayList at)
        {
            // Nothing happens when this item has no object yet.
            APWelsaRiaRun _APMBObj  = (APWelsaRiaRun)m_data.APObject;
            if (_APMBObj == null)
                return;
            _APMBObj.CfList = at;
        }

        /// <summary>
        /// Sends only for an event that passes the item's filter, is not an alarm, has a nonzero
        /// EmployeeID, lies within 10 seconds of now, and only when the item has an object and
        /// Enable is set; true means Send was called.
        /// </summary>
        public override bool EventDispatch(ref RAcsEvent Data,  string fhead, string guid = null)
        {
            if (!map.Filter.Filter(m_data.Filter, Data))
                return false;

            if (Data.isAlarm) return false;
            if (Data.Emp.EmployeeID == 0) return false;
            // Math.Abs applies the window both ways: an event stamped 12 seconds in the past or 12
            // seconds in the future is dropped.
            if (Math.Abs((DateTime.Now - Data.Datetime).TotalSeconds) > 10) return false;
            if (m_data.APObject == null) return false;
            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            // Enable is read from MapString on every event, not from the object.
            bool Enable = APExternal.ToBoolean(ht["Enable"]);
            if (!Enable) return false;

            APWelsaRiaRun sms = (APWelsaRiaRun)m_data.APObject;

            if (sms == null) return false;
            //遍历
            ArrayList Labels = map.GetRealLabelCoutData();

            sms.Clear();
            for (int i = 0, ji = Labels.Count; i <ji; i++)
            {
                RMapRealData dataItem = (RMapRealData)Labels[i];
                if (dataItem.MapType == "labelCount")
                {
                    sms.Add(dataItem.id, dataItem.Result, dataItem.Name);
                }
            }
            sms.Send();
            return true;
        }

        public override RMapRealData GetRealData()
        {
            RMapObject rec = new RMapObject();
            // rec refers to the item's own record, so setting Result here changes m_data as well.
            rec = this.m_data;
            rec.Result = "";
            if (rec.APObject != null)
                rec.Result = ((APWelsaRiaRun)rec.APObject).LastResult();
            return new RMapRealData(rec);
        }

        public override ArrayList GetMapItemSubToList(string UserId)
        {
            ArrayList item = GetMapItemSub(m_data.id);
            ArrayList item2 = GetMapItemByType(UserId, "labelCount");
            item = MBInfoToOneList(item, item2);
            return item;
        }
    }
}
