/*
 * Keeps an in-memory list of dashboard map items built from database rows, picks the item subclass
 * for each row's type, and routes requests, access events and live-data pushes to those items.
 * Full loads and single-item reloads replace or patch the list under a lock, while readers take an
 * array snapshot so item calls run outside the lock. When a requested id is not in memory, most
 * methods build a throwaway item of the requested type so the call still reaches that item type's
 * own methods. Uploaded images are written under Upload/Map/ with a new GUID file name and
 * reported back as an encoded result with an error flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 地图/看板:持有全部地图条目(TUserMap),分发事件,提供实时数据
    /// </summary>
    public class TMap
    {
        /// <summary>
        /// Handed to every item through SetOwnerMap, and also used here for user filters, client
        /// pushes, controller status and weather setup.
        /// </summary>
        private Mediator mediator;
        /// <summary>
        /// LoadMapItem replaces this list wholesale, and ReInitMapObj and RemoveItem patch it in
        /// place. Every read or write of it happens inside lock(Items).
        /// </summary>
        private List<TMapItem> Items = new List<TMapItem>();
        /// <summary>
        /// Set only through setStrMapSize and passed along with the item data in
        /// SetMapRealDataSend.
        /// </summary>
        private string strMapSize = "";

        /// <summary>
        /// 事件过滤器(Mediator 赋值)
        /// </summary>
        public APFilter Filter;

        public TMap(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 按类型建条目对象
        /// </summary>
        protected virtual TMapItem CreateItem(string MapType)
        {
            // Unknown or empty types fall back to a plain TMapItem, so this never returns null.
            // For example, "weather" yields an APWeather, and both "EventList" and "EmpInOutList"
            // yield an APEventList.
            switch (MapType)
            {
                case "labelCount": return new APlabelCount();
                case "Groupmove": return new APGroupmove();
                case "EventList":
                case "EmpInOutList": return new APEventList();
                case "door": return new APdoor();
                case "live": return new APlive();
                case "alarm": return new APalarm();
                case "slider": return new APSlider();
                case "weather": return new APWeather();
                case "weixin": return new APWeixin();
                case "imgSnap": return new APimgSnap();
                case "MBInfo": return new APMBInfo();
                default: return new TMapItem();
            }
        }

        /// <summary>
        /// The owner map and mediator are attached before LoadItem runs. If LoadItem throws, the
        /// error is logged and the partly loaded item is still returned. MapSize is assigned after
        /// the try block, so it is set even when loading fails. index is the row's position and is
        /// passed straight to LoadItem.
        /// </summary>
        private TMapItem NewItem(Hashtable rec, int index)
        {
            TMapItem item = CreateItem(APExternal.ToString(rec["MapType"], ""));
            item.SetOwnerMap(this, mediator);
            item.UserMapID = APExternal.ToString(rec["id"], "");
            try
            {
                item.LoadItem(rec, index);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("TMap.LoadItem " + item.UserMapID + ":" + ex.Message);
            }
            item.m_data.MapSize = APExternal.ToString(rec["MapSize"], "");
            return item;
        }

        /// <summary>
        /// 从数据库加载全部条目
        /// </summary>
        public void LoadMapItem()
        {
            // The new list is built outside the lock, so lookups keep using the old list during
            // the database read and item loading. Only the final reference swap is locked.
            ArrayList recs = DALMapItem.GetAll();
            List<TMapItem> list = new List<TMapItem>();
            for (int i = 0; i < recs.Count; i++)
                list.Add(NewItem((Hashtable)recs[i], i));
            lock (Items)
            {
                Items = list;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can loop over it and call into items without holding the
        /// lock, even if the list changes in the meantime.
        /// </summary>
        private TMapItem[] GetItems()
        {
            lock (Items)
            {
                return Items.ToArray();
            }
        }

        /// <summary>
        /// Convenience lookup that throws away the position and returns only the item or null.
        /// </summary>
        private TMapItem FindItem(string id)
        {
            int index = 0;
            return GetItem(id, ref index);
        }

        /// <summary>
        /// 按 id 取条目, index 为其位置(无则 null, -1)
        /// </summary>
        public TMapItem GetItem(string id, ref int index)
        {
            lock (Items)
            {
                // Matches on m_data.id, not on UserMapID, and returns only the first match.
                index = Items.FindIndex(t => t.m_data.id == id);
                return index < 0 ? null : Items[index];
            }
        }

        /// <summary>
        /// A user sees an item if they own it, or if DBUtil.checkIdinShare finds them in the item's
        /// ShareUser value.
        /// </summary>
        private static bool CanSee(string userid, RMapObject m)
        {
            return m.UserID == userid || DBUtil.checkIdinShare(userid, m.ShareUser);
        }

        /// <summary>
        /// 实时窗口的过滤
        /// </summary>
        public string GetLiveFilter(string userid)
        {
            // Returns "" when the user has no "live" filter record.
            Hashtable filter = mediator.GetOneUserFilter(userid, "live");
            return filter == null ? "" : APExternal.ToString(filter["Filter"], "");
        }

        /// <summary>
        /// 微信条目的关注列表
        /// </summary>
        public string GetWeixAtListAll(string userid, object Id)
        {
            string id = APExternal.ToString(Id, "");
            // The `as` cast gives null both for a missing id and for an item of another type, and
            // either case returns an encoded empty list.
            APWeixin wx = FindItem(id) as APWeixin;
            if (wx == null)
                return APExternal.Encode(new ArrayList());
            return APExternal.Encode(wx.GetWeixAtListAll(userid, id));
        }

        /// <summary>
        /// 各条目校验结果值
        /// </summary>
        public void CheckResultValue()
        {
            // An exception in one item is logged, and the loop continues with the rest.
            foreach (TMapItem item in GetItems())
            {
                try { item.CheckResultValue(); }
                catch (Exception ex) { WebServerLog.SetLog("CheckResultValue:" + ex.Message); }
            }
        }

        /// <summary>
        /// 用户可见的全部条目(本人或共享)
        /// </summary>
        public ArrayList GetUserMapArry(string userid)
        {
            ArrayList ret = new ArrayList();
            // Reads the rows from the database instead of using the memory list, so rows that are
            // not loaded yet still show up. For those rows, a temporary item is built with index 0
            // and is not added to Items.
            ArrayList recs = DALMapItem.GetAll();
            foreach (Hashtable r in recs)
            {
                Hashtable rec = r;
                TMapItem item = FindItem(APExternal.ToString(rec["id"], "")) ?? NewItem(rec, 0);
                // Visibility is decided by the item's GetMapItem. A null or empty table means the
                // user gets nothing for that row. rec is passed by ref, so GetMapItem may replace
                // it.
                Hashtable one = item.GetMapItem(userid, ref rec);
                if (one != null && one.Count > 0)
                    ret.Add(one);
            }
            return ret;
        }

        /// <summary>
        /// Resolves the id in three steps. A loaded item gets updated through the item and in
        /// memory. Failing that, an item row in the database is updated directly. Otherwise the id
        /// is treated as a whole map row and DALMap is updated.
        /// </summary>
        public void SetSize(string userid, object Id, object MapSize)
        {
            string id = APExternal.ToString(Id, "");
            string size = APExternal.ToString(MapSize, "");
            TMapItem item = FindItem(id);
            if (item != null)
            {
                item.SetSize(userid, id, size);
                item.m_data.MapSize = size;
            }
            else if (DALMapItem.GetMapItemById(id).Count > 0)
                DALMapItem.SetSize(userid, id, size);
            else
                DALMap.SetSize(userid, id, size);
        }

        /// <summary>
        /// Wrapper that always returns "", whichever branch SetSize takes.
        /// </summary>
        public string UpdateMapItemSize(string userid, object id, object MapSize)
        {
            SetSize(userid, id, MapSize);
            return "";
        }

        /// <summary>
        /// 新增条目,返回新 id
        /// </summary>
        public string AddMapObj(string UserId, object mapType, object mapString, object name, object vColumn)
        {
            string type = APExternal.ToString(mapType, "");
            // A temporary item performs the insert. A non-empty returned id then goes through
            // ReInitMapObj, which loads the new row into Items. An empty id skips the reload and
            // is returned as is.
            TMapItem item = CreateItem(type);
            item.SetOwnerMap(this, mediator);
            string id = item.Add(UserId, type, APExternal.ToString(mapString, ""), APExternal.ToString(name, ""), vColumn);
            if (id != "")
                ReInitMapObj(id);
            return id;
        }

        /// <summary>
        /// 修改条目
        /// </summary>
        public void EditItem(string UserId, object Id, object mapType, object mapString, object name, object vColumn, object Data)
        {
            // Falls back to a temporary item of the given type when the id is not loaded. After
            // the edit, a non-empty vColumn also writes sub records. The item is always reloaded
            // from the database afterwards, so the memory copy reflects what Edit stored.
            string id = APExternal.ToString(Id, "");
            TMapItem item = FindItem(id);
            if (item == null)
            {
                item = CreateItem(APExternal.ToString(mapType, ""));
                item.SetOwnerMap(this, mediator);
            }
            item.Edit(UserId, id, mapType, mapString, name, vColumn, Data);
            if (vColumn != null && APExternal.ToString(vColumn, "") != "")
                item.AddItemSub(UserId, id, vColumn);
            ReInitMapObj(id);
        }

        /// <summary>
        /// 条目名称/配置改写(条目调用)
        /// </summary>
        public void UpdateMap(string userid, string id, string Name, string MapType, string MapString)
        {
            // Writes the database first, then copies only name, type and config onto a loaded
            // item. Other memory fields, such as MapSize or Filter, are left alone.
            DALMapItem.Edit(userid, id, Name, MapType, MapString);
            TMapItem item = FindItem(id);
            if (item != null)
            {
                item.m_data.Name = Name;
                item.m_data.MapType = MapType;
                item.m_data.MapString = MapString;
            }
        }

        /// <summary>
        /// 条目的子记录(列/人员)
        /// </summary>
        public string GetOneMapTempRec(string UserId, object Id, object mapType)
        {
            // A temporary item gets the id set on m_data, so the sub-record lookup runs against
            // that id even when the item is not in memory.
            string id = APExternal.ToString(Id, "");
            TMapItem item = FindItem(id);
            if (item == null)
            {
                item = CreateItem(APExternal.ToString(mapType, ""));
                item.SetOwnerMap(this, mediator);
                item.m_data.id = id;
            }
            return APExternal.Encode(item.GetMapItemSubToList(UserId));
        }

        /// <summary>
        /// 用户某类型的条目
        /// </summary>
        public string GetMapObject(string UserId, object mapType)
        {
            string type = APExternal.ToString(mapType, "");
            // Always uses a fresh item and never looks in Items. Results therefore come from the
            // item type's own query for this user.
            TMapItem item = CreateItem(type);
            item.SetOwnerMap(this, mediator);
            return APExternal.Encode(item.GetMapItemByType(UserId, type));
        }

        /// <summary>
        /// 用户的人数统计条目
        /// </summary>
        public TMapItem[] GetCountLabelBJItem(string userid)
        {
            // Only labelCount items the user owns or shares in are returned, taken from a
            // snapshot.
            return GetItems().Where(t => t.m_data.MapType == "labelCount" && CanSee(userid, t.m_data)).ToArray();
        }

        /// <summary>
        /// 实时数据中的人数统计条目 (RMapRealData)
        /// </summary>
        public ArrayList GetRealLabelCoutData()
        {
            // Unlike GetCountLabelBJItem, this applies no user visibility check, so it returns
            // every labelCount item's live data.
            ArrayList ret = new ArrayList();
            foreach (TMapItem item in GetItems())
            {
                if (item.m_data.MapType == "labelCount")
                    ret.Add(item.GetRealData());
            }
            return ret;
        }

        /// <summary>
        /// 保存地图(TMap 行): data {id,MapName,config}
        /// </summary>
        public string SaveMap(object Data)
        {
            // Reads config from either "config" or "Config", and encodes it unless it is already a
            // string. An empty id gets a new GUID and is inserted. A non-empty id not found in the
            // database is inserted under that id. An existing id has its name and config updated.
            // The id used is returned in every case.
            Hashtable row = APExternal.ToHashtable(Data);
            string id = APExternal.ToString(row["id"], "");
            Hashtable hs = new Hashtable();
            hs["MapName"] = APExternal.ToString(row["MapName"], "");
            object config = row["config"] ?? row["Config"];
            hs["config"] = config is string ? (string)config : APExternal.Encode(config);
            if (id == "" || DALMap.GetMapById(id).Count == 0)
            {
                if (id == "") id = Guid.NewGuid().ToString();
                hs["id"] = id;
                DALMap.InsertMapObj(hs);
            }
            else
            {
                hs["id"] = id;
                DALMap.EditConfig(hs);
            }
            return id;
        }

        public string GetOneMap(object Id)
        {
            // Encodes whatever DALMap returns for the id, including an empty result when the map
            // does not exist.
            return APExternal.Encode(DALMap.GetMapById(APExternal.ToString(Id, "")));
        }

        public void setStrMapSize(string mapSize)
        {
            strMapSize = mapSize;
        }

        /// <summary>
        /// 保存条目的列/子记录
        /// </summary>
        public string UpdateUserMapRows(string UserId, object Id, object mapType, object rows)
        {
            // Like GetOneMapTempRec, this works on an unloaded id through a temporary item. rows
            // is converted to an ArrayList before being stored as sub records, and the method
            // always returns "".
            string id = APExternal.ToString(Id, "");
            TMapItem item = FindItem(id);
            if (item == null)
            {
                item = CreateItem(APExternal.ToString(mapType, ""));
                item.SetOwnerMap(this, mediator);
                item.m_data.id = id;
            }
            item.AddMapItemSub(UserId, id, APExternal.ToArrayList(rows));
            return "";
        }

        /// <summary>
        /// 上传文件存到 Upload/Map/ 下,返回相对路径
        /// </summary>
        private static readonly string[] ServerExts = { ".aspx", ".asp", ".ashx", ".asmx", ".asax", ".ascx", ".axd", ".asa", ".cdx", ".cer", ".config", ".cshtml", ".vbhtml", ".svc", ".soap", ".rem", ".shtml", ".shtm", ".stm", ".php", ".jsp", ".exe", ".dll", ".bat", ".cmd", ".com", ".ps1", ".vbs" };

        /// <summary>
        /// Accepts only HttpPostedFileBase or HttpPostedFile, and any other input returns "". The
        /// extension is trimmed and compared case-insensitively against ServerExts, so ".ASPX" is
        /// rejected with "". The client's file name is dropped: the file is stored as a
        /// 32-hex-digit GUID ("N" format) plus the original extension.
        /// </summary>
        private static string SaveUpload(string FilePath, object FData)
        {
            string name = "";
            Stream stream = null;
            if (FData is System.Web.HttpPostedFileBase)
            {
                name = ((System.Web.HttpPostedFileBase)FData).FileName;
                stream = ((System.Web.HttpPostedFileBase)FData).InputStream;
            }
            else if (FData is System.Web.HttpPostedFile)
            {
                name = ((System.Web.HttpPostedFile)FData).FileName;
                stream = ((System.Web.HttpPostedFile)FData).InputStream;
            }
            if (stream == null)
                return "";
            // Path.GetExtension returns "" for a name with no dot, so such a file is saved with no
            // extension.
            string ext = Path.GetExtension(name).Trim();
            if (ServerExts.Contains(ext, StringComparer.OrdinalIgnoreCase))
                return "";
            string rel = "Upload/Map/" + Guid.NewGuid().ToString("N") + ext;
            // A null FilePath is treated as "", which makes the path relative to the process's
            // current directory.
            string full = Path.Combine(FilePath ?? "", rel);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (FileStream fs = File.Create(full))
                stream.CopyTo(fs);
            return rel;
        }

        /// <summary>
        /// Strips everything up to the first comma, so "data:image/png;base64,iVBOR..." keeps only
        /// "iVBOR...". The output is always named .png. Convert.FromBase64String throws a
        /// FormatException on bad input, and nothing here catches it.
        /// </summary>
        private static string SaveBase64(string FilePath, string base64)
        {
            int comma = base64.IndexOf(',');
            if (comma >= 0) base64 = base64.Substring(comma + 1);
            string rel = "Upload/Map/" + Guid.NewGuid().ToString("N") + ".png";
            string full = Path.Combine(FilePath ?? "", rel);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, Convert.FromBase64String(base64));
            return rel;
        }

        /// <summary>
        /// Gives error -1 when no file was saved ("") and 0 otherwise. data carries the relative
        /// path.
        /// </summary>
        private static string FileResult(string file)
        {
            Hashtable ht = new Hashtable();
            ht["error"] = file == "" ? -1 : 0;
            ht["data"] = file;
            return APExternal.Encode(ht);
        }

        /// <summary>
        /// 地图背景图
        /// </summary>
        public string EditBGImage(string FilePath, object FData, object Id)
        {
            // The map's background is updated only when the upload was actually saved.
            string file = SaveUpload(FilePath, FData);
            if (file != "")
                DALMap.EditBGImage(APExternal.ToString(Id, ""), file);
            return FileResult(file);
        }

        /// <summary>
        /// 地图背景图(base64 或已存在的路径)
        /// </summary>
        public string EditBGImage1(string FilePath, object FData, object Id, object base64)
        {
            // Base64 data is decoded only when the flag is true and data is non-empty. Otherwise
            // data is used as a path. An empty string is also written to the map, which clears it,
            // and is reported as error -1.
            string data = APExternal.ToString(FData, "");
            string file = APExternal.ToBoolean(base64) && data != "" ? SaveBase64(FilePath, data) : data;
            DALMap.EditBGImage(APExternal.ToString(Id, ""), file);
            return FileResult(file);
        }

        /// <summary>
        /// 轮播图片
        /// </summary>
        public string SaveMapSlider(string Userid, string FilePath, object FData, object Id)
        {
            string file = SaveUpload(FilePath, FData);
            // The sub record stores the user, the item id, an empty third value and the saved
            // path, in that order.
            if (file != "")
                DALMapItemSub.SaveMapSlider(new object[] { Userid, APExternal.ToString(Id, ""), "", file });
            return FileResult(file);
        }

        /// <summary>
        /// 报警框某门的图片
        /// </summary>
        public string SaveMapAlarmPhoto(string Userid, string FilePath, object FData, object Id, object Index)
        {
            string file = SaveUpload(FilePath, FData);
            // Index selects which door slot of the alarm item gets the photo, and it is passed
            // through as a string.
            if (file != "")
                DALMap.SaveUserMapAlarm(Userid, APExternal.ToString(Id, ""), APExternal.ToString(Index, ""), file);
            return FileResult(file);
        }

        /// <summary>
        /// 图片条目
        /// </summary>
        public string SaveMapImgPhoto(string Userid, string FilePath, object FData, object Id)
        {
            string file = SaveUpload(FilePath, FData);
            if (file != "")
            {
                string id = APExternal.ToString(Id, "");
                // Updates only the database row. Any loaded item keeps its old image until it is
                // reloaded.
                DALMapItem.SetImage(id, file);
            }
            return FileResult(file);
        }

        /// <summary>
        /// 层级加减,返回新层级
        /// </summary>
        public string EditUserMapZIndex(string UserId, object Id, object Add)
        {
            string id = APExternal.ToString(Id, "");
            // An unloaded id falls back to a base TMapItem, so the layer change is handled by the
            // base logic whatever the item's type.
            TMapItem item = FindItem(id) ?? new TMapItem();
            item.SetOwnerMap(this, mediator);
            return item.SetLayOutLevel(UserId, id, Add);
        }

        /// <summary>
        /// 共享给其它用户
        /// </summary>
        public string UpdateMapItemShare(string UserId, object Id, object shareUser)
        {
            string id = APExternal.ToString(Id, "");
            // Uses the same base-item fallback as EditUserMapZIndex and always returns "".
            TMapItem item = FindItem(id) ?? new TMapItem();
            item.SetOwnerMap(this, mediator);
            item.ShareToOtherObj(UserId, id, shareUser);
            return "";
        }

        /// <summary>
        /// 内存中条目的共享用户
        /// </summary>
        public void UpdateRealShare(string id, string share)
        {
            // Changes memory only. This is meant for syncing an item after its share list was
            // saved elsewhere.
            TMapItem item = FindItem(id);
            if (item != null)
                item.m_data.ShareUser = share;
        }

        /// <summary>
        /// 删除条目
        /// </summary>
        public void RemoveItem(string UserId, string id)
        {
            // Delete runs through the item, or through a base item for unknown ids, before the
            // entry is dropped from memory. RemoveAll removes every entry carrying that id.
            TMapItem item = FindItem(id) ?? new TMapItem();
            item.SetOwnerMap(this, mediator);
            item.Delete(id);
            lock (Items)
            {
                Items.RemoveAll(t => t.m_data.id == id);
            }
        }

        /// <summary>
        /// 删除条目的子记录(图片等)
        /// </summary>
        public void RemoveUserMapTemp(string userid, string path, object field)
        {
            // Deletes the sub records matching the field value for this user.
            DALMapItemSub.DeleteByField(userid, APExternal.ToString(field, ""));
        }

        /// <summary>
        /// 从数据库重载一个条目
        /// </summary>
        public void ReInitMapObj(string id)
        {
            // The database read happens outside the lock, but NewItem and therefore LoadItem run
            // inside it. A vanished row removes the memory entry. An existing entry is replaced at
            // the same index, and a new one is appended with index Items.Count.
            ArrayList recs = DALMapItem.GetMapItemById(id);
            lock (Items)
            {
                int index = Items.FindIndex(t => t.m_data.id == id);
                if (recs.Count == 0)
                {
                    if (index >= 0) Items.RemoveAt(index);
                    return;
                }
                TMapItem item = NewItem((Hashtable)recs[0], index < 0 ? Items.Count : index);
                if (index >= 0) Items[index] = item;
                else Items.Add(item);
            }
        }

        /// <summary>
        /// 条目计数清零(empid 非空只清此人)
        /// </summary>
        public void ReMapObjZeroClearing(string id, string empid)
        {
            // Ids that are not loaded are ignored. An empty empid deletes all sub records and
            // clears the whole list. A given empid deletes and clears only that employee's
            // entries.
            TMapItem item = FindItem(id);
            if (item == null) return;
            if (string.IsNullOrEmpty(empid))
            {
                bool frmToDay = false;
                item.DeleteItemSub(id, ref frmToDay);
                item.ClearEmpList();
            }
            else
            {
                DALMapItemSub.DeleteByObjId(id, empid);
                item.ClearEmpList(empid);
            }
        }

        /// <summary>
        /// 条目配置 (id 行)
        /// </summary>
        public Hashtable GetMapObj(string id)
        {
            // When the item is not loaded, the row's stored MapType picks the temporary item's
            // class, and a missing row yields an empty Hashtable.
            TMapItem item = FindItem(id);
            if (item == null)
            {
                ArrayList recs = DALMapItem.GetMapItemById(id);
                if (recs.Count == 0) return new Hashtable();
                item = CreateItem(APExternal.ToString(((Hashtable)recs[0])["MapType"], ""));
                item.SetOwnerMap(this, mediator);
            }
            return item.GetMapObj(id);
        }

        /// <summary>
        /// 用户的一个条目(实时窗口等按类型)
        /// </summary>
        public string GetUserOneMap(string UserId, object EventType, object Id)
        {
            // The type comes from the caller's EventType and is used only when the id is not
            // loaded.
            string type = APExternal.ToString(EventType, "");
            string id = APExternal.ToString(Id, "");
            TMapItem item = FindItem(id);
            if (item == null)
            {
                item = CreateItem(type);
                item.SetOwnerMap(this, mediator);
            }
            return APExternal.Encode(item.GetMapObj(id, type, UserId));
        }

        /// <summary>
        /// 过滤改变:内存同步
        /// </summary>
        public void UpdateRealFilter(string userid, string id, string filter, string field)
        {
            // Returns early unless the item is both loaded and present in the database. The Filter
            // string is refreshed from the row. A Control value such as "[3,7]" becomes the int
            // array {3,7}, and an empty value gives an empty array. If Filter does not decode to a
            // Hashtable, intFilterControlID keeps its old value.
            ArrayList recs = DALMapItem.GetMapItemById(id);
            TMapItem item = FindItem(id);
            if (item == null || recs.Count == 0) return;
            item.m_data.Filter = APExternal.ToString(((Hashtable)recs[0])["Filter"], "");
            Hashtable f = APExternal.Decode(item.m_data.Filter) as Hashtable;
            if (f != null)
            {
                string control = APExternal.ToString(f["Control"], "");
                item.m_data.intFilterControlID = control == "" ? new int[] { } : APJson.JsonToModel<int[]>(control);
            }
        }

        /// <summary>
        /// 事件分发给各条目, 有条目处理即 true
        /// </summary>
        public bool EventDispatch(RAcsEvent Data, string fhead)
        {
            // Every item sees the event, even after one has handled it. Data is passed by ref, so
            // changes an item makes are seen by later items. Exceptions are logged per item and do
            // not stop dispatch.
            bool ret = false;
            foreach (TMapItem item in GetItems())
            {
                try
                {
                    if (item.EventDispatch(ref Data, fhead))
                        ret = true;
                }
                catch (Exception ex)
                {
                    WebServerLog.SetLog("EventDispatch " + item.m_data.id + ":" + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// 用户可见条目的实时数据
        /// </summary>
        public ArrayList GetMapRealData(string userid)
        {
            // UpdateRealData is called on the item's own m_data before reading the live data. An
            // item that throws is logged and left out of the result.
            ArrayList ret = new ArrayList();
            foreach (TMapItem item in GetItems())
            {
                if (!CanSee(userid, item.m_data)) continue;
                try
                {
                    RMapObject m = item.m_data;
                    item.UpdateRealData(ref m);
                    ret.Add(item.GetRealData());
                }
                catch (Exception ex)
                {
                    WebServerLog.SetLog("GetMapRealData:" + ex.Message);
                }
            }
            return ret;
        }

        /// <summary>
        /// 某控制器相关的门条目实时数据
        /// </summary>
        public ArrayList GetMapRealDoorData(string userid, string CtrlID)
        {
            // Each visible door item's MapString is parsed on every call, and its ControlID is
            // compared as a string. For example, "12" matches CtrlID "12" but not "012".
            ArrayList ret = new ArrayList();
            foreach (TMapItem item in GetItems())
            {
                if (item.m_data.MapType != "door" || !CanSee(userid, item.m_data)) continue;
                Hashtable ht = APExternal.ToHashtable(item.m_data.MapString);
                if (APExternal.ToString(ht["ControlID"], "") == CtrlID)
                    ret.Add(item.GetRealData());
            }
            return ret;
        }

        /// <summary>
        /// 推送全部实时数据给浏览器
        /// </summary>
        public void SetMapRealDataSend()
        {
            // Items whose GetRealData throws are skipped without logging. Nothing is pushed when
            // buildStr2Send returns "". GetItems is called again for MapDataHandle, so that
            // snapshot can differ from the one that was sent.
            ArrayList ret = new ArrayList();
            foreach (TMapItem item in GetItems())
            {
                try { ret.Add(item.GetRealData()); }
                catch (Exception) { }
            }
            string value = mediator.buildStr2Send("", "MapRealData", APExternal.Encode(ret));
            if (value != "")
                mediator.send2AllClient(value, 0);
            ExternalData.MapDataHandle.SetMapData(GetItems().Where(t => t.m_data != null).Select(t => t.m_data).ToList(), strMapSize);
        }

        public void SetMapObjHide(string strMapObjID, bool isHide)
        {
            // Changes only the in-memory Hide flag and ignores unknown ids.
            TMapItem item = FindItem(strMapObjID);
            if (item != null)
                item.m_data.Hide = isHide;
        }

        /// <summary>
        /// 门条目的控制器状态
        /// </summary>
        public string GetStatusByID(string ControlID)
        {
            return mediator.GetStatusByID(ControlID);
        }

        public TAPWeatherBase InitWeather(string Province, string District, string city, int index)
        {
            return mediator.InitWeather(Province, District, city, index);
        }

        /// <summary>
        /// 人员列表重算的时间/事件类型条件
        /// </summary>
        public void Buildsql(Hashtable cfg, ref string sql, bool FrmToDay, DateTime Datetime)
        {
            // Appends a lower bound on EventTime formatted as yyyy-MM-dd HH:mm:ss, then an
            // EventType filter. For example, with cfg EventType [1,2], the condition becomes
            // EventType in('1','2'). An empty list falls back to the in and out status strings
            // from EventTypeHandle.
            sql = APSystem.BuilWsql(sql, "(EventTime>='" + Datetime.ToString("yyyy-MM-dd HH:mm:ss") + "')");
            string types = SqlValues(APExternal.ToArrayList(cfg["EventType"]));
            if (types == "")
                types = EventTypeHandle.InStatusStr + "," + EventTypeHandle.OutStatusStr;
            sql = APSystem.BuilWsql(sql, "(EventType in(" + types + "))");
        }

        /// <summary>
        /// 过滤值列表 → SQL in(...) 中的字符串值 'a','b'
        /// </summary>
        public static string SqlValues(ArrayList values)
        {
            // Each value is wrapped in single quotes, with any inner quote doubled. For example,
            // ["a","b'c"] gives 'a','b''c'. An empty list gives "", which Buildsql treats as "use
            // defaults".
            return string.Join(",", values.Cast<object>().Select(o => "'" + APExternal.ToString(o, "").Replace("'", "''") + "'"));
        }
    }
}
