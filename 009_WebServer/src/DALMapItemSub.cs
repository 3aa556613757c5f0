/*
 * Reads and writes the TMapCountTemp table, which holds rows keyed by MapObjID in two kinds: event
 * rows that record an employee passing a door (with EventType, EmpID, controller, door and reader
 * taken from an RAcsEvent), and layout rows (field, image, door index, format, css) whose inserts
 * leave EventType out. Every method builds a parameterised SQL string and a Hashtable of parameter
 * values, then passes both to DBSys.Select or DBSys.Execute. The queries split the two kinds by
 * testing EventType for NULL. GetLikeRec combines the table's VCountEmp view with a per-map
 * display rule read from TUserMap. It resolves door names by direction, keeps each employee's
 * latest row and filters by the in/out rule before paging.
 */
using System;
using System.Collections;
using AcsSystem;

namespace WebServer
{
    public class DALMapItemSub
    {
        /// <summary>
        /// Returns the row list from DBSys.Select, not a number; the count sits under the "num" key
        /// of the first row.
        /// </summary>
        public static ArrayList GetNumById(string ObjID)
        {
            string sql = "select count(MapObjID) as num from TMapCountTemp where MapObjID=@MapObjID";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            return DBSys.Select(sql, hs);
        }

      
        public static ArrayList GetbyItemId(string ObjID)
        {
            // Only event rows come back, because the rows written without an RAcsEvent have no
            // EventType.
            string sql = "select * from TMapCountTemp where MapObjID=@MapObjID and  EventType IS NOT NULL";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            return DBSys.Select(sql, hs);
        }

        public static ArrayList GetbyIdAndOrder(string ObjID)
        {
            // Returns both event and layout rows; the ordering keeps each employee's rows together
            // and in SysTime order.
            string sql = "select * from TMapCountTemp where MapObjID=@MapObjID order by EmpID, SysTime";
            
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            ArrayList data = DBSys.Select(sql, hs);
            return data;
        }

        /// <summary>
        /// 加载窗口的时候 人员列表
        /// </summary>
        public static ArrayList GetbyIdAndOrderLoadEmpInOut(string ObjID)
        {
            // Same filter as GetbyItemId, with the ordering added so each employee's in/out
            // history reads chronologically.
            string sql = "select * from TMapCountTemp where MapObjID=@MapObjID and  EventType IS not NULL order by EmpID, SysTime";

            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            ArrayList data = DBSys.Select(sql, hs);
            return data;
        }
        /// <summary>
        /// 登陆规则 使用
        /// </summary>
        public static ArrayList GetbyIdAndOrderEmpInOut(string ObjID)
        {
            // Selects only the rows with NULL EventType, that is, the ones written by the inserts
            // that take no RAcsEvent.
            string sql = "select * from TMapCountTemp where MapObjID=@MapObjID and  EventType IS NULL order by EmpID, SysTime";

            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            ArrayList data = DBSys.Select(sql, hs);
            return data;
        }
        /// <summary>
        /// 保存地图esc变化
        /// </summary>
        public static void SaveMapSlider(object[] obj)
        {
            // obj must hold at least four elements: obj[1] supplies both MapObjID and EventStamp
            // and obj[3] supplies Field, while the other elements are not read here.
            string sql = @"insert TMapCountTemp(MapObjID,EventStamp,Field,Name,SysTime)
                           values(@MapObjID,@EventStamp,@Field,@Name,@SysTime)";

            Hashtable hs = new Hashtable();
            hs["MapObjID"] = APExternal.ToString(obj[1], "");

            hs["EventStamp"] = APExternal.ToString(obj[1], "");
         
            hs["SysTime"] = DateTime.Now;
            hs["Field"] = APExternal.ToString(obj[3], "");
            hs["Name"] = "";
            DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 保存条目（进出门）
        /// </summary>
        public static void AddMapItemSub(string ObjID, bool isAlarm, RAcsEvent Data, string Field, string ByGroup, string Name, ref RMapObject datas)
        {
            // One door event per call. EventStamp and EventTime come from the event, and SysTime
            // is the server clock at insert. Data.Emp must be non-null.
            string sql = @"insert TMapCountTemp(MapObjID,isAlarm, EmpID, EventType, EventStamp, EventTime,ControlID,
                            DoorID,Reader,Field,ByGroup,Name,SysTime)values(@MapObjID,@isAlarm, @EmpID, @EventType, 
                            @EventStamp, @EventTime,@ControlID,@DoorID,@Reader,@Field,@ByGroup,@Name,@SysTime)";

            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            hs["isAlarm"] = isAlarm;
            hs["EmpID"] = Data.Emp.EmpID;
            hs["EventType"] = Data.EventType;
            hs["EventStamp"] = Data.SaveTimeStamp;
            hs["EventTime"] = Data.Datetime;
            hs["SysTime"] = DateTime.Now;
            hs["ControlID"] = Data.ControlID;
            hs["DoorID"] = Data.DoorID;
            hs["Reader"] = Data.Reader;
            hs["Field"] = Field;
            hs["ByGroup"] = ByGroup;
            hs["Name"] = Name;
            DBSys.Execute(sql, hs);

        }

        public static void AddMapItemSub(string userid, string mid, string id, string field, string name, string format, string css)
        {
            string sql = @"insert TMapCountTemp(MapObjID,EmpID,EventStamp,Field,Name,Format,css,SysTime)
                           values(@MapObjID,@EmpID,@EventStamp,@Field,@Name,@Format,@css,@SysTime)";

            Hashtable hs = new Hashtable();
            // mid fills both MapObjID and EventStamp, which is the pair DeleteBatch matches on
            // when it removes one of these rows.
            hs["MapObjID"] = mid;
            hs["EventStamp"] = mid;
            hs["EmpID"] = id;
            hs["SysTime"] = DateTime.Now;
            hs["Field"] = field;
            hs["Name"] = name;
            hs["Format"] = format;
            hs["css"] = css;

            DBSys.Execute(sql, hs);
        }

        public static void Save(string userid, string id, string img)
        {
            string sql = @"insert TMapCountTemp(MapObjID,EventStamp,Field,Name,SysTime)
                           values(@MapObjID,@EventStamp,@Field,@Name,@SysTime)";
            
            Hashtable hs = new Hashtable();
            // Same id-as-EventStamp pattern; the image text is stored in Field and Name is an
            // empty string.
            hs["MapObjID"] = id;
            hs["EventStamp"] = id;
            hs["SysTime"] = DateTime.Now;
            hs["Field"] = img;
            hs["Name"] = "";
            DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 获取条目（进出门）
        /// </summary>
        public static ArrayList GetbyCondition(string ObjID, bool isAlarm, RAcsEvent Data, string Field)
        {
            // Rows must match the controller, door, map object, field and employee all at once,
            // and they return oldest first by SysTime.
            string sql = @"select * from TMapCountTemp where ControlID=@ControlID and DoorID = @DoorID and MapObjID=@MapObjID 
                            and Field=@Field and EmpID=@EmpID order by SysTime";

            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            hs["EmpID"] = Data.Emp.EmpID;
            hs["ControlID"] = Data.ControlID;
            hs["DoorID"] = Data.DoorID;
            hs["Field"] = Field;
            return DBSys.Select(sql, hs);            
        }

        public static void DeleteBatch(ArrayList datas, string Field, string ObjID)
        {
            string sql = "delete TMapCountTemp where EventStamp=@EventStamp and MapObjID=@MapObjID ";
            // Scans row Hashtables shaped like those from the select methods. It stops at the
            // first one whose Field equals the argument, so at most one DELETE runs even if
            // several rows share that Field.
            for (int i = 0; i < datas.Count; i++)
            {
                Hashtable hs = (Hashtable)datas[i];
                string tempField = APExternal.ToString(hs["Field"], "");
                if (tempField == Field)
                {
                    // This writes into the caller's row Hashtable, which then serves as the
                    // parameter set; its own EventStamp picks the row to delete.
                    hs["MapObjID"] = ObjID;
                    DBSys.Execute(sql, hs);
                    return;
                }
            }
        }


        public static void DeleteDoorById(string id, string index)
        {
            // Removes every row with this door index on the map object, whether it is an event row
            // or a layout row.
            string sql = "delete from TMapCountTemp where MapObjID=@MapObjID and DoorID=@DoorID";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = id;
            hs["DoorID"] = index;
            DBSys.Execute(sql, hs);
        }

        public static void AddDoor(string id, string index, string img)
        {
            // Like Save, but it also stores DoorID, so DeleteDoorById can remove exactly this
            // door's rows later.
            string sql = @"insert TMapCountTemp(MapObjID,EventStamp,Field,Name,DoorID,SysTime)
                           values(@MapObjID,@EventStamp,@Field,@Name,@DoorID,@SysTime)";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = id;
            hs["EventStamp"] = id;
            hs["SysTime"] = DateTime.Now;
            hs["Field"] = img;
            hs["DoorID"] = index;
            hs["Name"] = "";
            DBSys.Execute(sql, hs);
        }

        public static void DeleteByField(string userid, string Field)
        {
            // Not limited to one map object: every row with this Field is deleted.
            string sql = "delete TMapCountTemp where Field=@Field";
            Hashtable hs = new Hashtable();
            hs["Field"] = Field;
            DBSys.Execute(sql, hs);
        }

        public static void DeleteByObjId(string ObjID)
        {
            // Clears only event rows, where both EventType and EmpID are set, and leaves the
            // layout rows in place.
            string sql = "delete TMapCountTemp where MapObjID =@MapObjID and  EventType IS not NULL and EmpID  IS not null";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            DBSys.Execute(sql, hs);
        }
        public static void DeleteByObjId(string ObjID, string empid)
        {
            // Removes all of one employee's rows on the map object, of either kind.
            string sql = "delete TMapCountTemp where MapObjID =@MapObjID and empid=@empid";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            hs["empid"] = empid;
            DBSys.Execute(sql, hs);
        }
        public static void DeleteInOutListByObjId(string ObjID)
        {
            // The reverse of the single-argument DeleteByObjId: it removes only the rows with NULL
            // EventType.
            string sql = "delete TMapCountTemp where MapObjID =@MapObjID and  EventType IS NULL";
            Hashtable hs = new Hashtable();
            hs["MapObjID"] = ObjID;
            DBSys.Execute(sql, hs);
        }

        public static Hashtable GetLikeRec(string id, APPage page, string DeptSelect, string DeptList)
        {
            // MapString is decoded by APExternal.Decode into a Hashtable, and its "Field" entry is
            // the display rule: "in", "out" or "all".
            string sql = "SELECT tm.MapString FROM TUserMap tm WHERE tm.id=@id";
            Hashtable pms = new Hashtable();
            pms["id"] = id;
            System.Data.DataSet rs =DBSys.Query(sql,pms);
            // With no TUserMap row, the result is an empty Hashtable rather than a paged result.
            if (rs == null || rs.Tables.Count == 0 || rs.Tables[0].Rows.Count == 0) return new Hashtable();
            Hashtable mapInfo = APExternal.Decode(APExternal.ToString(rs.Tables[0].Rows[0][0], "")) as Hashtable;
            string field = mapInfo == null ? "" : APExternal.ToString(mapInfo["Field"], "");
            // A missing or undecodable rule, or an empty one, falls back to "all", which shows
            // every employee.
            if (field == "") {
                field = "all";
            }
            sql = @" SELECT *, EmployeeID as id from VCountEmp where (Deleted=0) and (MapObjID=@id)";

            Hashtable hs = new Hashtable();
            hs["id"] = id;

            // Each comma-separated department ID becomes its own parameter, so the list text never
            // goes into the SQL itself.
            if (!string.IsNullOrEmpty(DeptSelect))
                sql += " and (DeptID in(" + AddInParams(hs, "DeptSelect", DeptSelect) + "))";
            
            // A DeptList of "0" adds no department filter.
            if (!string.IsNullOrEmpty(DeptList))
                if (DeptList != "0")
                    sql += " and (DeptID in(" + AddInParams(hs, "DeptList", DeptList) + "))";

            if (!string.IsNullOrEmpty(page.Key))
            {
                sql += " and ( (EmployeeName  like  @key) or (EmployeeCode like @key\n" +
                ") or (EnglishName like @key\n" +
                ") or (CardNo like @key\n" +
                ") or (Phone  like @key\n" +
                ") or (PersonCode like @key\n" +
                ") or (Car like @key\n" +
                ") or (DeptName like @key\n" +
                ") or (JobName like @key\n" +
                ") or (AccessName like @key\n" +
                ") or (Home like @key))";
                // The key is wrapped in % for a substring match, and the same parameter is used
                // for every listed column.
                hs["key"] = "%" + page.Key + "%";
            }
            
            sql = DBUtil.GetsortOrder(sql, page, "EventTime");

            ArrayList arrData = DBSys.Select(sql, hs);
            foreach (Hashtable item in arrData)
            {
                // EventType is passed as the Reader argument, so type 10 picks the "Out" name and
                // any other value picks "In".
                item["DoorName"] = GetDoorName(APExternal.ToString(item["DoorName"], ""), APExternal.ToInt(item["EventType"], 0));
            }

            //人员显示规则 
            arrData = GetLikeRecHandle(field, arrData);

            Hashtable rs1 = DBUtil.GetSelectRs(arrData, page);

            return rs1;
        }

        private static string AddInParams(Hashtable hs, string prefix, string list)
        {
            // For example, prefix "DeptSelect" and list "1,'2'" set DeptSelect0="1" and
            // DeptSelect1="2" and return "@DeptSelect0,@DeptSelect1". Surrounding spaces and
            // single quotes are stripped from each item.
            string[] items = list.Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string name = prefix + i;
                names[i] = "@" + name;
                hs[name] = items[i].Trim().Trim('\'');
            }
            return string.Join(",", names);
        }

        private static bool IsJson(string DoorName)
        {
            // Any text containing both braces is treated as JSON. A p without braces is returned
            // unchanged by GetDoorName.
            return DoorName.Contains("{") && DoorName.Contains("}");
        }

        public static string GetDoorName(string p,int Reader =11)
        {
            if (IsJson(p))
            {
                Hashtable tb = APExternal.ToHashtable(p);
                // Only Reader 10 selects the "Out" name; the default of 11 and every other value
                // selects "In".
                if (Reader == 10) {
                   return  APExternal.ToString(tb["Out"],"");
                }else
                {
                    return APExternal.ToString(tb["In"], "");
                }
               
            }
            else
                return p;
        }

        private static ArrayList GetLikeRecHandle(string field, ArrayList arrData)
        {


            // Keyed by the row's id string (EmployeeID), so each employee ends up with exactly one
            // row.
            Hashtable distinctData = new Hashtable();
            bool isShow = false;
            //过滤数据 只展示最新的一条数据 再判断规则是否显示
            foreach (Hashtable ht in arrData)
            {
                Object tempValue = distinctData[ht["id"].ToString()];
                if (tempValue != null)
                {
                    Hashtable tempHt = tempValue as Hashtable;
                    // Unparseable times become DateTime's default value. The comparison is
                    // strictly greater, so on a tie the row seen first stays. For example, rows at
                    // 08:00 and 09:00 for the same id keep the 09:00 row.
                    if (APExternal.ToDate(ht["EventTime"], new DateTime()) > APExternal.ToDate(tempHt["EventTime"],new DateTime()))
                        distinctData[ht["id"].ToString()] = ht;
                }
                else
                {
                    distinctData[ht["id"].ToString()] = ht;
                }
            }


            ArrayList arrDatas = new ArrayList();
            // Hashtable enumeration order is unspecified, so the returned list does not keep the
            // order of the SQL sort.
            foreach (Hashtable ht in distinctData.Values)
            {
                isShow = false;
                if (field == "all")
                {
                    isShow = true;
                }
                else if (field == "out" && ht["EventType"].ToString() == "10")
                {
                    isShow = true;
                }
                else if (field == "in" && ht["EventType"].ToString() == "11")
                {
                    isShow = true;
                }

                if (isShow)
                {
                    arrDatas.Add(ht);
                }
            }

            return arrDatas;
        }

        /// <summary>
        /// 更新 进出门数据  新增时间字段，guid 为进或出刷卡记录的stamp
        /// </summary>
        public static void UpdateEmpListDT(RMapTempObj obj, RAcsEvent rae, string guid = null, bool IsBoundary = false)
        {
            string sql;
            Hashtable hs;
            // With no guid, EventTime is set on every row of this employee on the map object, in
            // AcsTime.TimeLongFormat.
            if (guid == null)
            {
                sql = "update TMapCountTemp set  EventTime=@EventTime where EmpID=@EmpID and MapObjID=@MapObjID ";
                hs = new Hashtable();
                hs["MapObjID"] = obj.MapObjID;
                hs["EventTime"] = rae.Datetime.ToString(AcsTime.TimeLongFormat);
                hs["EmpID"] = obj.EmpID;
           DBSys.Execute(sql, hs);
            }
            else
            {
                // With a guid, the update goes to Map.EditEmplistSQL3.UpdateEmpList along with the
                // formatted time, the event's SaveTimeStamp and the guid.
                if (IsBoundary)
                {
                    Map.EditEmplistSQL3.UpdateEmpList(obj.EmpID, obj.MapObjID, rae.Datetime.ToString(AcsTime.TimeLongFormat), rae.SaveTimeStamp, guid);
                }
                else
                {
                    Map.EditEmplistSQL3.UpdateEmpList(obj.EmpID, obj.MapObjID, rae.Datetime.ToString(AcsTime.TimeLongFormat), rae.SaveTimeStamp, guid);

                }
            }
        }
        
    }
}
