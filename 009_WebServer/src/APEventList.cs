/*
 * Keeps a short rolling list of recent access events for one map object, and loads that object's
 * stored sub-items. EventDispatch trims the shared event list, then merges the event and its
 * employee into one Hashtable and appends it. LoadItemSub reads the stored sub-records for
 * m_data.id and adds their count to Value. It also turns each record into an RMapTempObj and
 * records the order of field headers and each field's format. Adding and converting sub-items is
 * handed to a TAddItem helper. GetMapItem returns an empty table to a user who neither owns the
 * record nor is listed as sharing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    public class APEventList : TMapItem
    {
        /// <summary>
        /// Created in the constructor; AddItemSub and GetItemSub both forward to it, so it is set
        /// before either can run.
        /// </summary>
        private TAddItem item;
        public APEventList()
            : base()
        {
            item = new TAddItem();
        }
        public override void AddItemSub(string userid, string mid, Object rows)
        {
            item.AddItemSub(userid, mid, rows);
        }

        public override ArrayList GetMapItemSub(string ObjID)
        {
            // Reads the ordered sub-records for the object id, then converts them through
            // GetItemSub, and so through the TAddItem helper.
            return this.GetItemSub(DALMapItemSub.GetbyIdAndOrder(ObjID));
        }

        public override bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            // The count is read without the lock and read again inside it. The loop drops entries
            // from the front, oldest first, until fewer than five remain, so with the Add below
            // the list ends at five. Example: with 7 entries, three are removed, leaving 4, and
            // the new event makes 5.
            if (m_data.rMapEventList.RAcsEventList.Count >= 5)
            {
                lock (m_data.rMapEventList.RAcsEventList)
                {
                    while (m_data.rMapEventList.RAcsEventList.Count >= 5)
                    {
                        m_data.rMapEventList.RAcsEventList.RemoveAt(0);
                    }
                }
            }
            // EventTime is replaced by Datetime, which the event class sets to PC time, before the
            // event is serialized; the stored entry therefore carries that time.
            Data.EventTime = Data.Datetime;
            // Encoding and then decoding turns the public fields of the event, and then of Emp,
            // into Hashtables keyed by field name. If Decode yields anything other than a
            // Hashtable, the `as` cast gives null.
            Hashtable hashtable = APExternal.Decode(APExternal.Encode(Data)) as Hashtable;
            Hashtable hashtable1 = APExternal.Decode(APExternal.Encode(Data.Emp)) as Hashtable;
            // Employee keys are written over event keys, so when both have a field with the same
            // name, the employee's value is kept.
            foreach (DictionaryEntry h in hashtable1)
            {
                hashtable[h.Key] = h.Value;
            }
            m_data.rMapEventList.RAcsEventList.Add(hashtable);
            return false;
        }

        public override ArrayList GetItemSub(ArrayList data)
        {
            return item.GetItemSub(data);
        }

        public override Hashtable GetMapObj(string id)
        {
            ArrayList records = base.GetMapObjCfg(id);
            return DBUtil.GetFirstRec(records);
        }

        /// <summary>
        /// Unless rec's UserID equals userid, or DBUtil.checkIdinShare finds userid in rec's
        /// ShareUser, an empty Hashtable is returned and nothing else is read.
        /// </summary>
        public override Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
            //record  userid shareuser
            if (APExternal.ToString(rec["UserID"], "") != userid && !DBUtil.checkIdinShare(userid, APExternal.ToString(rec["ShareUser"], "")))
            {
                return new Hashtable();
            }
            // FillObj builds the base fields, and "data" gets the sub-items for rec["id"]. That id
            // must not be null, since ToString is called on it directly.
            Hashtable hashtable = base.FillObj(rec, "");
            hashtable["data"] = GetMapItemSub(rec["id"].ToString());
            Hashtable hashtable1 = APExternal.ToHashtable(rec["MapString"]);

            string image = APExternal.ToString(rec["Image"], "");
            // MapString is rewritten only when the record has a non-empty Image: the image is
            // merged into the parsed MapString, which is then encoded again. Otherwise MapString
            // stays as FillObj left it.
            if (image != "")
            {
                hashtable1["Image"] = image;
                hashtable["MapString"] = APExternal.Encode(hashtable1);

            }
            return hashtable;
        }

        protected override void LoadItemSub(int index)
        {
            try
            {
                // With no stored rows the method returns at once, so Value, Result, HeaderList and
                // FormatList keep their earlier values.
                ArrayList itemSubs = DALMapItemSub.GetbyIdAndOrder(m_data.id);
                if (itemSubs.Count == 0)
                {
                    return;
                }
                // Value is added to, not set. Example: Value 2 and three rows give Value 5 and
                // Result "5".
                m_data.Value += itemSubs.Count;
                m_data.Result = m_data.Value.ToString();
                List<string> heads = new List<string>();
                Dictionary<string, string> formats = new Dictionary<string, string>();

                foreach (Hashtable rec in itemSubs)
                {
                    RMapTempObj temp = new RMapTempObj();
                    temp.MapObjID = APExternal.ToString(rec["MapObjID"], "");
                    temp.isAlarm = APExternal.ToBoolean(rec["isAlarm"]);
                    temp.EmpID = APExternal.ToString(rec["EmpID"], "");
                    temp.EventType = Convert.ToByte(rec["EventType"]);
                    temp.EventStamp = APExternal.ToString(rec["EventStamp"], "");
                    temp.EventTime = APExternal.ToDate(rec["EventTime"], System.DateTime.Now);
                    temp.ControlID = APExternal.ToInt(rec["ControlID"], 0);
                    temp.CustomColor = MemoryTBHandle.EventType.GetEventFrontColor(APExternal.ToInt(temp.EventType, 0));
                    temp.DoorID = APExternal.ToInt(rec["DoorID"], 0);
                    temp.Reader = Convert.ToByte(rec["Reader"]);
                    temp.Field = APExternal.ToString(rec["Field"], "");
                    temp.ByGroup = APExternal.ToString(rec["ByGroup"], "");
                    temp.Name = APExternal.ToString(rec["Name"], "");
                    temp.SysTime = APExternal.ToDate(rec["SysTime"], System.DateTime.Now);
                    // heads keeps row order and keeps a repeated Field each time it appears, while
                    // formats keeps only the last Format seen for that Field.
                    heads.Add(temp.Field);
                    formats[temp.Field] = APExternal.ToString(rec["Format"], "");
                    if (m_data.Items != null)
                    {
                        // Each row gets a fresh GUID key, so keys never clash. When Items is null
                        // the row is not stored, but its header and format are still collected.
                        m_data.Items.Add(Guid.NewGuid().ToString(), temp);
                    }
                }
                // HeaderList and FormatList are replaced only after every row is read. An
                // exception in any row, such as Convert.ToByte failing on EventType or Reader,
                // jumps to the empty catch. The old lists then stay, while the changed Value and
                // any Items already added remain.
                m_data.rMapEventList.HeaderList = heads;
                m_data.FormatList = formats;
            }
            catch (Exception)
            {
            }
        }
    }
}
