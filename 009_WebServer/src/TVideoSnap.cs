/*
 * Takes still pictures from cameras listed in the TVideo table and manages those camera records.
 * SnapThread and SnapVideo walk an event's vediosnaps and call Snap for each entry. Snap gets a
 * session from Login, which reuses one cached in logins or reads the row and logs in through the
 * device SDK. Snap then writes the picture to the given path and records the result in online, and
 * a failed picture ends the session through Logout. The management methods read and write TVideo
 * through DBSys, add the cached Online flag and strip passwords from returned rows. Both
 * dictionaries are shared across threads and only touched under locker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using VideoAP;

namespace WebServer
{
    /// <summary>
    /// 摄像头（TVideo）管理与事件抓拍：地图抓拍标签（APimgSnap）把要抓的摄像头和文件放进 RAcsEvent.vediosnaps，
    /// 这里登录摄像头（IVideo：VideoType 0 海康 VideoHC，1 大华 ClassVideoDahuaSnap）抓图保存到 ProjectData/Snap/yyyyMMdd/
    /// </summary>
    public class TVideoSnap
    {
        private Mediator mediator;
        /// <summary>
        /// Guards logins and online together; SDK calls and database reads run outside it so one
        /// slow camera does not block the others.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>VideoID → 设备SDK与登录号</summary>
        private readonly Dictionary<string, KeyValuePair<IVideo, string>> logins = new Dictionary<string, KeyValuePair<IVideo, string>>();
        /// <summary>
        /// VideoID → result of the most recent login or snap attempt; it is not polled, so a camera
        /// nobody has used since startup has no entry and reports offline.
        /// </summary>
        private readonly Dictionary<string, bool> online = new Dictionary<string, bool>();

        /// <summary>
        /// The alias gives each row both VideoID and id keys, so rows sent back by the page work
        /// with either key in GetVideoSnapBase64 and SaveVideo.
        /// </summary>
        private const string SelectSql = "select *, VideoID as id from TVideo ";

        public TVideoSnap(Mediator _mediator)
        {
            mediator = _mediator;
        }

        #region 抓拍
        /// <summary>
        /// 按事件的 vediosnaps 抓图（同步）
        /// </summary>
        public void SnapVideo(ref RAcsEvent data)
        {
            if (data == null || data.vediosnaps == null) return;
            // ToArray iterates over a copy, so the list can change while a background snap is
            // running without breaking the loop.
            foreach (TVedioSnap tv in data.vediosnaps.ToArray())
            {
                if (!tv.SnapImg) continue;
                // The path is passed with forward slashes; Path.GetDirectoryName in Snap still
                // finds its folder.
                string file = tv.snappath.Replace('\\', '/');
                // The result is ignored: a failed camera is logged or marked offline and the loop
                // goes on to the next entry.
                Snap(tv.videoid, ref file);
            }
        }

        /// <summary>
        /// 事件有待抓的图时在后台线程抓图并返回 true（文件名已在 data.Snaps）
        /// </summary>
        public bool SnapThread(RAcsEvent data)
        {
            if (data == null || data.vediosnaps == null || data.vediosnaps.Count == 0) return false;
            // Without file names already in Snaps there is nothing to report, so no thread is
            // started even when cameras are listed.
            if (data.Snaps == null || data.Snaps.Count == 0) return false;
            RAcsEvent e = data;
            Thread t = new Thread(() =>
            {
                try { SnapVideo(ref e); }
                catch (Exception ex) { WebSocketLog.SetLog("TVideoSnap.SnapThread:" + ex.Message); }
            });
            // A background thread does not keep the process alive at shutdown.
            t.IsBackground = true;
            t.Start();
            // Returns as soon as the thread starts, before any picture exists; exceptions in the
            // thread are only logged.
            return true;
        }

        /// <summary>
        /// 一台摄像头抓一张图到 file
        /// </summary>
        private bool Snap(string videoID, ref string file)
        {
            KeyValuePair<IVideo, string> login;
            if (!Login(videoID, out login)) return false;
            string dir = Path.GetDirectoryName(file);
            // Creates the dated folder on demand; a bare file name has an empty directory and is
            // written relative to the current directory.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
            bool ok = login.Key.SnapPicture(login.Value, ref file);
            lock (locker) { online[videoID] = ok; }
            // Dropping the session after a failure makes the next Snap do a fresh login instead of
            // reusing a possibly dead handle.
            if (!ok) Logout(videoID);
            return ok;
        }

        private bool Login(string videoID, out KeyValuePair<IVideo, string> login)
        {
            lock (locker)
            {
                // Cache hit: no database read and no SDK login.
                if (logins.TryGetValue(videoID, out login)) return true;
            }
            Hashtable v = DBUtil.GetFirstRec(GetVideo(videoID));
            // An unknown VideoID gives an empty record and fails here; a missing Enable value
            // counts as enabled.
            if (v.Count == 0 || !APExternal.ToBoolean(v["Enable"] ?? true)) return false;
            // Only type 1 selects ClassVideoDahuaSnap; 0 and any other value fall back to VideoHC.
            IVideo dev = CreateVideo(APExternal.ToInt(v["VideoType"], 0));
            string id = dev.login(APExternal.ToString(v["IP"], ""), APExternal.ToInt(v["Port"], 8000),
                APExternal.ToString(v["UserName"], ""), APExternal.ToString(v["Password"], ""));
            // The SDK signals failure with an empty id or "-1".
            bool ok = !string.IsNullOrEmpty(id) && id != "-1";
            lock (locker)
            {
                online[videoID] = ok;
                if (ok)
                {
                    login = new KeyValuePair<IVideo, string>(dev, id);
                    // Only successful logins are cached; a failed one is retried on the next Snap.
                    logins[videoID] = login;
                }
            }
            if (!ok) WebSocketLog.SetLog("TVideoSnap.Login " + videoID + ":" + dev.GetLastError());
            return ok;
        }

        private void Logout(string videoID)
        {
            KeyValuePair<IVideo, string> login;
            lock (locker)
            {
                // The session is removed from the cache under the lock, but the SDK logout runs
                // after the lock is released.
                if (!logins.TryGetValue(videoID, out login)) return;
                logins.Remove(videoID);
            }
            // Logout errors are swallowed because the session is already gone from the cache.
            try { login.Key.logout(login.Value); } catch (Exception) { }
        }

        private static IVideo CreateVideo(int type)
        {
            TAPVideo ap = new TAPVideo();
            if (type == 1) return new ClassVideoDahuaSnap(ap);
            return new VideoHC(ap);
        }

        /// <summary>
        /// 事件的抓拍文件：rpath/ProjectData/Snap/yyyyMMdd/ 下名称含 PhotoFileName 的 jpg（返回相对路径）
        /// </summary>
        public ArrayList GetSnapPathFiles(string rpath, DateTime eventTime, string PhotoFileName)
        {
            ArrayList ret = new ArrayList();
            if (string.IsNullOrEmpty(PhotoFileName)) return ret;
            // Example: PhotoFileName "E12" lists every file in that day's folder whose name
            // contains E12 and returns names such as ProjectData/Snap/<yyyyMMdd>/xE12y.jpg.
            string rel = "ProjectData/Snap/" + eventTime.ToString("yyyyMMdd") + "/";
            // With a null rpath the folder is resolved relative to the current directory.
            string dir = Path.Combine(rpath ?? "", rel);
            if (!Directory.Exists(dir)) return ret;
            foreach (string f in Directory.GetFiles(dir, "*" + PhotoFileName + "*"))
            {
                ret.Add(rel + Path.GetFileName(f));
            }
            ret.Sort();
            return ret;
        }

        /// <summary>
        /// 摄像头当前画面的 BASE64 JPEG（table 为 TVideo 行），失败为空串
        /// </summary>
        public string GetVideoSnapBase64(Hashtable table)
        {
            if (table == null) return "";
            string id = APExternal.ToString(table["VideoID"] ?? table["id"], "");
            // A GUID in the temp name stops two simultaneous requests for the same camera from
            // overwriting each other's file.
            string file = Path.Combine(Path.GetTempPath(), "videosnap_" + id + "_" + Guid.NewGuid().ToString("N") + ".jpg");
            try
            {
                if (!Snap(id, ref file) || !File.Exists(file)) return "";
                return Convert.ToBase64String(File.ReadAllBytes(file));
            }
            finally
            {
                // The temp file is always removed, whether the snap failed, succeeded or threw.
                if (File.Exists(file)) File.Delete(file);
            }
        }
        #endregion

        #region 摄像头管理
        private ArrayList GetVideo(string id)
        {
            Hashtable ht = new Hashtable();
            string sql = SelectSql;
            // An empty id returns every camera; GetAllVideos and GetAllOnlineVideos rely on this.
            if (!string.IsNullOrEmpty(id))
            {
                sql += " where VideoID=@VideoID";
                ht["VideoID"] = id;
            }
            return DBSys.Select(sql, ht);
        }

        /// <summary>
        /// 分页查询摄像头（关键字匹配名称/IP），返回 {"total","data"}，带在线状态 Online
        /// </summary>
        public string SearchVideo(APPage page)
        {
            Hashtable ht = new Hashtable();
            string sql = SelectSql;
            if (!string.IsNullOrEmpty(page.Key))
            {
                sql += " where (VideoName like @Key or IP like @Key)";
                // The keyword is wrapped in % wildcards, so "10.0" also matches an IP such as
                // 192.10.0.5.
                ht["Key"] = "%" + page.Key + "%";
            }
            sql = DBUtil.GetsortOrder(sql, page, "VideoID");
            ArrayList list = DBSys.Select(sql, ht);
            // Runs before paging so every returned row has Online set and no Password.
            SetOnline(list);
            return APExternal.Encode(DBUtil.GetSelectRs(list, page));
        }

        public string GetAllVideos()
        {
            ArrayList list = GetVideo("");
            SetOnline(list);
            return APExternal.Encode(list);
        }

        /// <summary>
        /// 最近一次登录/抓图成功的摄像头
        /// </summary>
        public string GetAllOnlineVideos()
        {
            ArrayList list = GetVideo("");
            SetOnline(list);
            ArrayList ret = new ArrayList();
            foreach (Hashtable h in list)
            {
                // Only cameras whose last login or snap succeeded in this process are included.
                if (APExternal.ToBoolean(h["Online"])) ret.Add(h);
            }
            return APExternal.Encode(ret);
        }

        public string GetVideoByid(object Id)
        {
            return APExternal.Encode(DBUtil.GetFirstRec(GetVideo(APExternal.ToString(Id, ""))));
        }

        /// <summary>
        /// 新增（无 VideoID/id）或修改摄像头，返回 VideoID；修改后重新登录
        /// </summary>
        public string SaveVideo(object Data)
        {
            // Accepts a Hashtable already decoded, or JSON text; anything else returns an empty
            // string.
            Hashtable d = Data as Hashtable ?? APExternal.Decode(APExternal.ToString(Data, "")) as Hashtable;
            if (d == null) return "";
            Hashtable ht = new Hashtable();
            ht["VideoName"] = APExternal.ToString(d["VideoName"], "");
            ht["VideoType"] = APExternal.ToInt(d["VideoType"], 0);
            ht["IP"] = APExternal.ToString(d["IP"], "");
            ht["Port"] = APExternal.ToInt(d["Port"], 8000);
            ht["UserName"] = APExternal.ToString(d["UserName"], "");
            ht["Password"] = APExternal.ToString(d["Password"], "");
            // A missing Enable field means enabled (1); a present one is stored as 1 or 0.
            ht["Enable"] = d.Contains("Enable") ? (APExternal.ToBoolean(d["Enable"]) ? 1 : 0) : 1;
            ht["Note"] = APExternal.ToString(d["Note"], "");
            string id = APExternal.ToString(d["VideoID"] ?? d["id"], "");
            // An id of "" or "0" means a new camera; the insert returns the new identity as the
            // result.
            if (id == "" || id == "0")
            {
                return DBSys.ExecuteWithid(@"insert into TVideo (VideoName,VideoType,IP,Port,UserName,Password,Enable,Note)
                    values(@VideoName,@VideoType,@IP,@Port,@UserName,@Password,@Enable,@Note) select @@IDENTITY", ht).ToString();
            }
            ht["VideoID"] = id;
            DBSys.Execute(@"update TVideo set VideoName=@VideoName,VideoType=@VideoType,IP=@IP,Port=@Port,UserName=@UserName,
                Password=@Password,Enable=@Enable,Note=@Note where VideoID=@VideoID", ht);
            // Ends any cached session so the next snap logs in with the saved IP, port and
            // credentials.
            Logout(id);
            return id;
        }

        /// <summary>
        /// 删除摄像头（id 可逗号分隔），返回删除个数
        /// </summary>
        public string RemoveVideo(object Id)
        {
            int n = 0;
            // Example: "3, 5,,7" processes ids 3, 5 and 7 and returns "3"; the count is of
            // non-empty ids, not rows the delete actually removed.
            foreach (string s in APExternal.ToString(Id, "").Split(','))
            {
                string id = s.Trim();
                if (id == "") continue;
                Logout(id);
                Hashtable ht = new Hashtable();
                ht["VideoID"] = id;
                DBSys.Execute("delete TVideo where VideoID=@VideoID", ht);
                n++;
            }
            return n.ToString();
        }

        /// <summary>
        /// 用表单数据（未保存）测试登录，返回 {result, msg}
        /// </summary>
        public string TestVideoConnect(object Data)
        {
            // Unparsable input becomes an empty table, which tests type 0 on port 8000 with blank
            // address and credentials.
            Hashtable d = Data as Hashtable ?? APExternal.Decode(APExternal.ToString(Data, "")) as Hashtable ?? new Hashtable();
            IVideo dev = CreateVideo(APExternal.ToInt(d["VideoType"], 0));
            string id = dev.login(APExternal.ToString(d["IP"], ""), APExternal.ToInt(d["Port"], 8000),
                APExternal.ToString(d["UserName"], ""), APExternal.ToString(d["Password"], ""));
            bool ok = !string.IsNullOrEmpty(id) && id != "-1";
            Hashtable ret = new Hashtable();
            ret["result"] = ok;
            ret["msg"] = ok ? "" : dev.GetLastError();
            // The test session is closed on success and never touches the logins cache or online
            // state.
            if (ok) dev.logout(id);
            return APExternal.Encode(ret);
        }

        /// <summary>
        /// 用已保存的摄像头抓一张图，返回 {result, data(BASE64)}
        /// </summary>
        public string TestVideoSnap(object Data)
        {
            Hashtable d = Data as Hashtable ?? APExternal.Decode(APExternal.ToString(Data, "")) as Hashtable ?? new Hashtable();
            // Snaps through the saved record identified by VideoID or id, so form edits not yet
            // saved are ignored and the cached session is reused.
            string b64 = GetVideoSnapBase64(d);
            Hashtable ret = new Hashtable();
            ret["result"] = b64 != "";
            ret["data"] = b64;
            return APExternal.Encode(ret);
        }

        private void SetOnline(ArrayList list)
        {
            lock (locker)
            {
                foreach (Hashtable h in list)
                {
                    string id = APExternal.ToString(h["VideoID"], "");
                    // A camera with no recorded attempt reports false.
                    h["Online"] = online.ContainsKey(id) && online[id];
                    // Removes the password from each row in place before the rows are encoded for
                    // the browser.
                    h.Remove("Password");
                }
            }
        }
        #endregion
    }
}
