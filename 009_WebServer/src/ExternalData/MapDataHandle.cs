/*
 * Builds the text and layout for each LED display from map controls and LED label configuration
 * rows, then serves the result to callers. SetMapData starts a rebuild only when none is running,
 * guarded by IsRun. For each distinct LedID, the rebuild matches configuration rows to map
 * controls by id and resolves each control's text by its type: a static name, the control's live
 * result, a field of the latest event, or a rendered event list. It then scales each control's
 * position, stores the list in GroupsData and serializes all groups into LedJson. SetEventData
 * swaps in the event snapshot that event-linked labels read on the next rebuild, and GetMapData
 * and GetLedJson return the stored results.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WebServer.ExternalData.Model;

namespace WebServer.ExternalData
{
    /// <summary>
    /// Every member is static, so the stored groups, event snapshot, format table, JSON and run
    /// flag are shared by all callers. GroupsData is never cleared, so groups from earlier rebuilds
    /// stay and are serialized again even if their LedID no longer appears in the configuration.
    /// </summary>
    public class MapDataHandle
    {
        /// <summary>
        /// 所有LED配置及显示内容
        /// </summary>
        static Dictionary<string, List<MapObj>> GroupsData = new Dictionary<string, List<MapObj>>();
        /// <summary>
        /// 事件数据
        /// </summary>
        static Hashtable EventData = new Hashtable();
        /// <summary>
        /// 时间格式
        /// </summary>
        static Hashtable Timeformat = new Hashtable();
        /// <summary>
        /// 执行任务
        /// </summary>
        public static bool IsRun = false;

        /// <summary>
        /// 转换地图数据
        /// </summary>
        /// <param name="al"></param>
        /// <param name="strMapSize"></param>
        public static void SetMapData(List<RMapObject> al, string strMapSize)
        {
            // A call made while a rebuild is still in progress returns at once and its control
            // list is not processed. SetMapDataTask runs on the caller's thread and clears the
            // flag on each exit path.
            if (!IsRun)
            {
                IsRun = true;
                SetMapDataTask(al, strMapSize);
            }
        }

        /// <summary>
        /// 设置事件数据
        /// </summary>
        /// <param name="json"></param>
        public static void SetEventData(string json)
        {
            // The raw JSON goes to the real-time monitoring queue first. The decoded table then
            // replaces the previous event snapshot entirely, and if the JSON does not decode to a
            // Hashtable the snapshot becomes null.
            RealTimeMonitoringData.AddQueue(json);
            EventData = APExternal.Decode(json) as Hashtable;
        }


        /// <summary>
        /// Holds the serialized GroupsData from the most recent rebuild and stays empty until a
        /// rebuild first reaches serialization.
        /// </summary>
        private static string LedJson = "";

        /// <summary>
        /// 转换地图数据
        /// </summary>
        /// <param name="al"></param>
        /// <param name="strMapSize"></param>
        private static void SetMapDataTask(List<RMapObject> al, string strMapSize)
        {
            try
            {
                // Each row binds one LED label to a map control through MapOID and carries LedID,
                // Scale, top/left offsets, Width/Height adjustments, MoveType, Key, FontSize and
                // TimeFormat.
                List<Hashtable> LedConfigLabelList = MemoryTBHandle.LedConfigLabel.GetLedConfigLabel();
                // With no configuration there is nothing to build, so GroupsData and LedJson keep
                // their previous contents.
                if (LedConfigLabelList.Count == 0)
                {
                    IsRun = false;
                    return;
                }
                // Configuration rows without any map controls are logged as an abnormal in-memory
                // control count, and the rebuild stops without touching stored data.
                if (LedConfigLabelList.Count > 0 && al.Count == 0)
                {
                    WebServerLog.SetLog("内存中地图控件数量异常");
                    IsRun = false;
                    return;
                }
                int top = 0, left = 0;
                // The map offset arrives as JSON whose top and left are strings such as "12px", so
                // the suffix is stripped before conversion with 0 as the default. An empty string
                // leaves both at 0.
                if (strMapSize != "")
                {
                    Hashtable h_Size = APExternal.Decode(strMapSize) as Hashtable;
                    top = APExternal.ToInt(h_Size["top"].ToString().Replace("px", ""), 0);
                    left = APExternal.ToInt(h_Size["left"].ToString().Replace("px", ""), 0);
                }

                string strSF = "100";
                double sf = 10;
                // One display group is built per distinct LedID, and all rows sharing that LedID
                // feed the same LED.
                IEnumerable<string> ledIDS = LedConfigLabelList.AsEnumerable().Select(t => t["LedID"].ToString()).Distinct();
                lock (ledIDS)
                {
                    foreach (var id in ledIDS)
                    {
                        IEnumerable<Hashtable> KeyDt = LedConfigLabelList.Where(t => t["LedID"].ToString() == id);
                        if (KeyDt.Count() == 0)
                            continue;
                        // Scale is a percentage taken from the group's first row only, so Scale
                        // "75" gives sf 0.75. A non-numeric scale throws here, outside
                        // SetOneData's own catch, which ends the loop and skips the serialization
                        // below.
                        strSF = KeyDt.ToList()[0]["Scale"].ToString();
                        sf = (double.Parse(strSF) / 100);
                        SetOneData(al, top, left, sf, id, KeyDt.ToList());
                    }
                }
                lock (GroupsData)
                {
                    // Serialization covers every group in GroupsData, not only the ones rebuilt in
                    // this pass. An empty result is logged but still stored.
                    LedJson = APJson.ModelToJson(GroupsData);
                    if (string.IsNullOrEmpty(LedJson))
                    {
                        LedLog.SetLog("GroupsData转换成LedJson==空");
                    }
                }
            }
            catch (Exception e)
            {
                WebSocketLog.SetLog("SetMapData:" + e.ToString());
            }
            // Reached after both normal completion and a caught exception, so a failure does not
            // leave later calls blocked.
            IsRun = false;
        }


        /// <summary>
        /// 为每个LED配置控件数据
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="sf"></param>
        /// <param name="id"></param>
        /// <param name="dt"></param>
        private static void SetOneData(List<RMapObject> ar, int top, int left, double sf, string id, List<Hashtable> dt)
        {
            try
            {
                // The group's stored list is replaced only after every row has been processed, so
                // an exception part way through leaves the previous list for this LedID in place.
                List<MapObj> Data = new List<MapObj>();
                foreach (Hashtable hl in dt)
                {
                    // Each configuration row is paired with every control whose id equals its
                    // MapOID. A control referenced by two rows yields two entries, and a row with
                    // no matching control yields none.
                    foreach (var v in ar)
                    {
                        if (hl["MapOID"].ToString() != v.id)
                            continue;
                        if (string.IsNullOrEmpty(v.id))
                            continue;
                        // Controls with a type name GetMapType does not know, or a MapSize that
                        // does not decode to an object, are skipped without failing the group.
                        string MapType = GetMapType(v.MapType);
                        Hashtable h_size = APExternal.Decode(v.MapSize) as Hashtable;
                        if (h_size == null || MapType == "")
                            continue;
                        Hashtable h_Map = APExternal.Decode(v.MapString) as Hashtable;
                        MapData data = new MapData();
                        // Type 1 (label) shows its static Name when it has no link or the link is
                        // "none", and otherwise shows the control's live Result. Hide blanks the
                        // text but keeps the entry, so its position is still sent.
                        if (MapType == "1")
                        {
                            string rs = APExternal.ToString(h_Map["link"], "");
                            if (rs == "" || rs == "none")
                            {
                                data.Value = APExternal.ToString(h_Map["Name"], "");
                            }
                            else
                            {
                                data.MapObjectName = APExternal.ToString(h_Map["Name"], "");
                                data.Value = v.Result;
                            }
                            if (v.Hide)
                                data.Value = "";
                        }
                        else if (MapType == "3")
                        {
                            data.MapObjectName = APExternal.ToString(h_Map["LabelName"], "");
                            // Type 3 (labelmove) uses link as a field name in the latest event.
                            // EventTime is reformatted with the control's timeformat, falling back
                            // to AcsTime.TimeLongFormat, and other fields are copied as text.
                            string rs = APExternal.ToString(h_Map["link"], "");
                            if (rs == "" || rs == "none")
                            {
                                data.Value = APExternal.ToString(h_Map["Name"], "");
                            }
                            else
                            {
                                if (rs == "EventTime")
                                {
                                    // This local string shadows the static Timeformat table within
                                    // this block.
                                    string Timeformat = APExternal.ToString(h_Map["timeformat"], "");
                                    if (Timeformat == "")
                                        Timeformat = AcsTime.TimeLongFormat;

                                    string sTime = APExternal.ToString(EventData[rs], "");
                                    if (sTime != "")
                                        data.Value = DateTime.Parse(sTime).ToString(Timeformat);
                                }
                                else
                                    data.Value = APExternal.ToString(EventData[rs], "");
                                // When the event lacks the field or it is empty, the same key is
                                // looked up in the event's nested Emp table.
                                if (data.Value == "")
                                {
                                    Hashtable Emp = EventData["Emp"] as Hashtable;
                                    if (Emp != null)
                                    {
                                        data.Value = APExternal.ToString(Emp[rs], "");
                                    }
                                }
                            }
                        }
                        else if (MapType == "4")
                        {
                            data.MapObjectName = APExternal.ToString(h_Map["Name"], "");
                            // Type 4 (SysTime) produces no text here. Its format, the control's
                            // own or the default long format, is recorded in the static Timeformat
                            // table under the control id.
                            string tf = APExternal.ToString(h_Map["timeformat"], "");
                            if (tf == "")
                                tf = AcsTime.TimeLongFormat;

                            data.Value = "";
                            Timeformat[v.id] = tf;
                        }
                        else if (MapType == "6")
                        {
                            data.MapObjectName = APExternal.ToString(h_Map["Name"], "");
                            // Type 6 (EventList, EmpInOutList) takes its text from
                            // SetEventListValue, one record per line.
                            data.Value = SetEventListValue(v);
                        }
                        else
                        {
                            // Types 2 and 5 show the control's Result unchanged.
                            data.MapObjectName = APExternal.ToString(h_Map["Name"], "");
                            data.Value = v.Result;
                        }

                        data.MapID = v.id;
                        data.UserID = v.UserID;
                        data.MapType = MapType;
                        MapObj m = new MapObj();
                        m.value = data.Value;
                        // int.Parse throws on a non-numeric LedID or MoveType, which lands in this
                        // method's catch and leaves the group's stored list unchanged.
                        m.GroupID = int.Parse(id);
                        m.name = data.MapID;
                        // Position and size come from the control's MapSize with "px" stripped.
                        // The row's Width and Height are added to the size as adjustments, and
                        // size is never scaled.
                        m.top = APExternal.ToInt2(h_size["top"].ToString().Replace("px", ""), 0);
                        m.left = APExternal.ToInt2(h_size["left"].ToString().Replace("px", ""), 0);
                        m.width = APExternal.ToInt2(h_size["width"].ToString().Replace("px", ""), 0) + APExternal.ToInt2(hl["Width"], 0);
                        m.height = APExternal.ToInt2(h_size["height"].ToString().Replace("px", ""), 0) + APExternal.ToInt2(hl["Height"], 0);
                        m.MapType = int.Parse(MapType);
                        m.ShowMode = int.Parse(hl["MoveType"].ToString());
                        m.Key = APExternal.ToString(hl["Key"], "");
                        m.LabelName = APExternal.ToString(h_Map["Name"], "");
                        m.FontSize = APExternal.ToString(hl["FontSize"], "12");
                        m.FontColor = APExternal.ToString(h_Map["color"], "");
                        m.TimeFormat = APExternal.ToString(hl["TimeFormat"], "");
                        // Scaling applies only to the map coordinates, and the row's top and left
                        // offsets are added afterwards unscaled. For example, control top "200px"
                        // with Scale "50" and row top 10 gives 100 + 10 = 110.
                        SetMapSize(m, sf);
                        m.top = m.top + APExternal.ToInt2(hl["top"], 0);
                        m.left = m.left + APExternal.ToInt2(hl["left"], 0);
                        Data.Add(m);
                    }
                }
                GroupsData[id] = Data;
            }
            catch (Exception e)
            {
                WebSocketLog.SetLog("SetOneData:" + e.ToString());
            }
        }

        /// <summary>
        /// 刷卡记录
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private static string SetEventListValue(RMapObject d)
        {
            try
            {
                // MapString supplies RecMaxNum, the number of lines shown, which defaults to 3.
                List<string> Header = d.rMapEventList.HeaderList;
                List<Hashtable> L = d.rMapEventList.RAcsEventList;
                Hashtable h_Map = APExternal.Decode(d.MapString) as Hashtable;
                int RecMaxNum = APExternal.ToInt(h_Map["RecMaxNum"], 3);
                // With more rows than can be shown, the first row moves to the end of the
                // control's own list, so each rebuild scrolls the display by one. For example,
                // rows a..e with RecMaxNum 3 become b,c,d,e,a and show b,c,d, and the next rebuild
                // shows c,d,e.
                if (L.Count > RecMaxNum)
                {
                    Hashtable h = L[0];
                    L.RemoveAt(0);
                    L.Add(h);
                }

                Dictionary<string, string> Format = d.FormatList;
                if (L.Count == 0)
                    return "";
                StringBuilder sb = new StringBuilder();
                int i = 0;
                foreach (Hashtable h in L)
                {
                    // i counts only rendered rows, because a null row continues before the
                    // increment and so does not use up one of the RecMaxNum slots.
                    if (i < RecMaxNum)
                    {
                        if (h == null)
                            continue;
                        StringBuilder sb_Line = new StringBuilder();
                        // Columns follow HeaderList order joined with "|", Substring(1) drops the
                        // leading separator, and each record ends with CRLF.
                        foreach (string key in Header)
                        {
                            string Value = APExternal.ToString(h[key], "");
                            if (key == "EventTime")
                            {
                                // A missing EventTime entry in FormatList or an unparsable time
                                // throws, and the catch turns the whole list into an empty string.
                                string Timeformat = APExternal.ToString(Format[key], "");
                                if (Timeformat == "")
                                    Timeformat = AcsTime.TimeLongFormat;
                                Value = DateTime.Parse(Value).ToString(Timeformat);
                            }
                            sb_Line.Append("|" + Value);
                        }
                        sb.Append(sb_Line.ToString().Substring(1) + "\r\n");
                    }
                    else
                        break;
                    i++;
                }
                return sb.ToString();
            }
            catch (Exception)
            {

                return "";
            }
        }

        private static void SetMapSize(MapObj m, double sf)
        {
            // Scales the coordinate and rounds it to a whole number through the "0" format, so 123
            // × 0.8 = 98.4 becomes 98.
            m.top = int.Parse((m.top * sf).ToString("0"));
            m.left = int.Parse((m.left * sf).ToString("0"));
        }

        /// <summary>
        /// 将相对坐标转换绝对坐标
        /// 第一个控件重置为top left
        /// </summary>
        /// <param name="data"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        private static void SetOrigin(List<MapObj> data, int top = 0, int left = 0)
        {
            // Shifts all objects so the smallest left and smallest top land on the given left and
            // top, keeping their relative layout. For example, objects at (40, 20) and (70, 50)
            // with origin 0,0 become (0, 0) and (30, 30), and an empty list changes nothing.
            int jLeft = 0, jTop = 0;
            var orderBy = data.OrderBy(t => t.left).ToArray();
            if (orderBy.Count() > 0)
            {
                MapObj list = orderBy.First();
                jLeft = list.left;
            }
            orderBy = data.OrderBy(t => t.top).ToArray();
            if (orderBy.Count() > 0)
            {
                MapObj list = orderBy.First();
                jTop = list.top;
            }
            data.ToList().ForEach(t =>
            {
                SetNewTopLeft(t, jLeft, jTop, left, top);
            });
        }

        private static void SetNewTopLeft(MapObj o, int jLeft, int jTop, int left, int top)
        {
            // Every object is offset by the same amounts, so the spacing between objects is
            // preserved.
            o.left = (o.left - jLeft) + left;
            o.top = (o.top - jTop) + top;
        }

        /// <summary>
        /// 获取Led显示数据
        /// </summary>
        /// <returns></returns>
        public static object GetMapData(Hashtable da)
        {
            try
            {
                // An empty or missing GroupID returns the whole dictionary keyed by LedID, a known
                // id returns that LED's stored list itself, and an unknown id returns a new empty
                // list.
                string GroupID = APExternal.ToString(da["GroupID"], "");
                if (string.IsNullOrEmpty(GroupID))
                    return GroupsData;//暂时返回所有地图数据
                if (GroupsData.ContainsKey(GroupID))
                    return GroupsData[GroupID];
                else
                    return new List<MapObj>();//没有指定分组
            }
            catch (Exception e)
            {
                // On any exception, including a null argument, the caller gets an empty ArrayList,
                // a different type from the normal results.
                WebSocketLog.SetLog("GetMapData:" + e.ToString());
                return new ArrayList();
            }
        }

        /// <summary>
        /// 获取所有显示数据
        /// </summary>
        /// <returns></returns>
        public static string GetLedJson()
        {
            // Returns the JSON from the last completed serialization and does not start a rebuild.
            return LedJson;
        }



        /// <summary>
        /// 匹配名称
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private static string GetMapType(string o)
        {
            // Maps a control type name to the numeric code that SetOneData branches on and stores
            // in MapObj.MapType. The counting label variants share code 2, both list kinds share
            // 6, and an unknown name gives "", which makes SetOneData skip the control.
            switch (o)
            {
                case "label":
                    return "1";
                case "labelCount":
                case "NewCountLabel":
                case "NewCountLabelArea":
                case "NewCountLabelCard":
                case "NewCountLabelInControl":
                case "NewCountLabelOut":
                    return "2";
                case "labelmove":
                    return "3";
                case "SysTime":
                    return "4";
                case "Groupmove":
                    return "5";
                case "EventList":
                case "EmpInOutList":
                    return "6";
                default:
                    return "";
            }
        }
    }
}
