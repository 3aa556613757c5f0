/*
 * Saves access-control card and alarm events, resolves stored card numbers and employees, and
 * reads, edits or deletes event rows. SaveCardEvent is the main write path. Non-visitor events go
 * to a batch writer. Visitor events are inserted here and also update the visitor's entry or exit
 * time, after SetESDValues and GetESDMode have added ESD test columns to the same parameter table.
 * GetESDMode keeps a static lookup loaded from the ESDMode table on first use. Most methods build
 * a parameter Hashtable keyed by the SQL parameter names and pass it with the SQL to DBSys.
 */
using NorleVo;
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using WebServer.DAL;

namespace WebServer
{
    /// <summary>
    /// All members are static; the only shared state is the ESD mode cache and its log.
    /// </summary>
    public class DALEvent
    {
        /// <summary>
        /// data.Emp must not be null, because its isVisitor flag is read before anything else;
        /// RealCard is stored as CardNo.
        /// </summary>
        public static void SaveCardEvent(RAcsEvent data, string RealCard)
        {
            if (data.Emp.isVisitor == 0)
            {
                // Events with isVisitor == 0 are queued through DAEventBatchAdd and the method
                // returns, so none of the visitor time bookkeeping below runs for them.
                DAEventBatchAdd.Add(data, RealCard);
                APBaseParam.IsDBOpen = true;
                return;
            }
            string sql = "insert into  TEvent( EmployeeID ,Reader, EmpID, ControlID , DoorID,EventTime,CardNo,EventType,PhotoFileName,SaveTimeStamp,ESDResistance,ESDResult,ESDMode,Note)\r\n                            values ( @EmployeeID,@Reader, @EmpID , @ControlID ,  @DoorID  ,@EventTime , @CardNo, @EventType,@PhotoFileName,@SaveTimeStamp,@ESDResistance,@ESDResult,@ESDMode,@Note)";
            // The visitor's EntryTime is read before the insert, so the branch below sees the
            // state from before this event.
            string sqlTime = "select EntryTime from TVisitor where EmpID=@EmpID";
            SqlParameter[] timeParameters = new SqlParameter[]
            {
                new SqlParameter("@EmpID", (object)data.Emp.EmpID ?? "")
            };
            DataTable dt = DBSys.QueryDataTable(sqlTime, timeParameters);
            // APExternal.ToInt defaults to 0, so a missing or non-numeric employee, reader, door
            // or controller value is stored as 0; the three ESD columns start empty and
            // SetESDValues overwrites them when the event carries an active test.
            Hashtable ho = new Hashtable { 
            { 
                "EmployeeID",
                APExternal.ToInt(data.Emp.EmployeeID, 0)
            },
            { 
                "Reader",
                APExternal.ToInt(data.Reader, 0)
            },
            { 
                "EmpID",
                data.Emp.EmpID
            },
            { 
                "DoorID",
                APExternal.ToInt(data.DoorID, 0)
            },
            { 
                "ControlID",
                APExternal.ToInt(data.ControlID, 0)
            },
            { 
                "EventTime",
                data.Datetime
            },
            { 
                "CardNo",
                RealCard
            },
            { 
                "EventType",
                data.EventType
            },
            { 
                "PhotoFileName",
                data.Snapfilename
            },
            { 
                "SaveTimeStamp",
                data.SaveTimeStamp
            },
            { 
                "ESDResistance",
                ""
            },
            { 
                "ESDResult",
                ""
            },
            { 
                "ESDMode",
                ""
            }
            };
            SetESDValues(ho, data.ESDValues);
            DBSys.Execute(sql, ho);
            // Every TVisitor row for this EmpID is handled with the same parameter table; an error
            // on one row is swallowed and the loop goes on.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow drTime in dt.Rows)
                {
                    try
                    {
                        // A NULL EntryTime reads as an empty string, so the first event for a
                        // visitor records the entry time.
                        if (drTime["EntryTime"].ToString() == null || drTime["EntryTime"].ToString() == ""){
                            string sqlEntryTime1 = "update TVisitor set EntryTime=@EventTime where EmpID=@EmpID";
                            DBSys.Execute(sqlEntryTime1, ho);
                        }                            
                        else
                        {
                            // Stay length in whole minutes, rounded up: entry 09:00:00 and event
                            // 10:30:20 give 90.33 minutes, stored as 91. Each later event
                            // overwrites OutTime and BetweenTime, so the latest event counts as
                            // the exit.
                            var muns = Math.Ceiling((data.Datetime - (DateTime)drTime["EntryTime"]).TotalMinutes);
                            string sqlEntryTime = "update TVisitor set OutTime=@EventTime,BetweenTime='" + muns + "' where EmpID=@EmpID";
                            DBSys.Execute(sqlEntryTime, ho);
                        }
                           
                    }
                    catch
                    {
                    }
                }
            }
            APBaseParam.IsDBOpen = true;
        }

        /// <summary>
        /// Loads all non-deleted employees, copies CardNo into RealCardNo, passes that column
        /// through DBSys.CardFormatArrayList and looks for a row whose resulting value equals
        /// oldCard.
        /// </summary>
        public static string GetCardFormat(string oldCard)
        {
            try
            {
                string sql = "SELECT t.EmployeeID,t.EmpID, t.CardNo,t.CardNo AS RealCardNo FROM TEmployee t WHERE t.[Deleted]=0";
                DataTable dt = DBSys.Query(sql, null).Tables[0];
                DBSys.CardFormatArrayList(dt, "RealCardNo");
                EnumerableRowCollection<DataRow> queryDataRow = from t in dt.AsEnumerable()
                    where t["RealCardNo"].ToString() == oldCard
                    select t;
                // CopyToDataTable throws when no row matched; the catch turns that, and any query
                // failure, into returning oldCard unchanged.
                DataTable queryDataTable = queryDataRow.CopyToDataTable<DataRow>();
                if (queryDataTable.Rows.Count > 0)
                {
                    return queryDataTable.Rows[0]["RealCardNo"].ToString();
                }
            }
            catch
            {
            }
            return oldCard;
        }

        /// <summary>
        /// Returns at once; MapOutDoor runs on a thread-pool task, once per stamp, and a failing
        /// stamp is logged without stopping the rest. The list is enumerated on that task after
        /// return, so the caller must not change it afterwards.
        /// </summary>
        public static void MapBulkOutDoor(List<string> SaveTimeStampList)
        {
            Task.Factory.StartNew(delegate {
                foreach (string item in SaveTimeStampList)
                {
                    try
                    {
                        MapOutDoor(item);
                    }
                    catch (Exception ex)
                    {
                        TestLog.SetLog(ex.ToString());
                    }
                }
            });
        }

        private static void MapOutDoor(string SaveTimeStamp)
        {
            // Copies every TEvent row with this SaveTimeStamp into a new row with the current
            // server time, EventType 10 and a fresh NEWID() stamp, so the copy has its own
            // SaveTimeStamp; when nothing matches, nothing is inserted.
            string sql = "INSERT INTO TEvent(EventTime,EmployeeID,CardNo,DoorID,ControlID,Reader,EventType,[Modify],UserID,ArformTime,PhotoFileName,VideoFile1,\r\nVideoFile2,ESDValue,EmpID,SaveTimeStamp,Note,ESDResistance,ESDResult,ESDMode,IsUpload,IsFinish,requestSerialCode,ReturnMessage) \r\nSELECT GETDATE() AS EventTime,\r\n\tEmployeeID,\r\n\tCardNo,\r\n\tDoorID,\r\n\tControlID,\r\n\tReader,\r\n\t10 AS EventType,\r\n\t[Modify],\r\n\tUserID,\r\n\tArformTime,\r\n\tPhotoFileName,\r\n\tVideoFile1,\r\n\tVideoFile2,\r\n\tESDValue,\r\n\tEmpID,\r\n\tNEWID() AS SaveTimeStamp,\r\n\tNote,\r\n\tESDResistance,\r\n\tESDResult,\r\n\tESDMode,\r\n\tIsUpload,\r\n\tIsFinish,\r\n\trequestSerialCode,\r\n\tReturnMessage FROM TEvent WHERE SaveTimeStamp=@SaveTimeStamp";
            Hashtable ht = new Hashtable();
            ht["SaveTimeStamp"] = SaveTimeStamp;
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// Unlike the overload above, this one formats CardNo and leaves RealCardNo as stored. A
        /// formatted number is matched and mapped back to the stored card, and the employee's EmpID
        /// and EmployeeID are also written into rs. rs is untouched when nothing matches or the
        /// query fails.
        /// </summary>
        public static void GetCardFormat(string oldCard, Hashtable rs)
        {
            try
            {
                string sql = "SELECT t.EmployeeID,t.EmpID, t.CardNo,t.CardNo AS RealCardNo FROM TEmployee t WHERE t.[Deleted]=0";
                DataTable dt = DBSys.Query(sql, null).Tables[0];
                DBSys.CardFormatArrayList(dt, "CardNo");
                EnumerableRowCollection<DataRow> queryDataRow = from t in dt.AsEnumerable()
                    where t["CardNo"].ToString() == oldCard
                    select t;
                DataTable queryDataTable = queryDataRow.CopyToDataTable<DataRow>();
                if (queryDataTable.Rows.Count > 0)
                {
                    rs["EmpID"] = queryDataTable.Rows[0]["EmpID"].ToString();
                    rs["EmployeeID"] = queryDataTable.Rows[0]["EmployeeID"].ToString();
                    rs["CardNo"] = queryDataTable.Rows[0]["RealCardNo"].ToString();
                }
            }
            catch
            {
            }
        }

        public static void SaveAlarmEvent(RAcsEvent data)
        {
            try
            {
                // The event type goes into TAlarm's AlarmType column, and DoorID and ControlID are
                // passed without the integer conversion used for card events; any database error
                // is swallowed.
                string sql = "insert into  TAlarm  (ControlID,DoorID, EventTime, AlarmType,PhotoFileName,SaveTimeStamp )\r\n                                values ( @ControlID,@DoorID,@EventTime,@EventType,@PhotoFileName,@SaveTimeStamp)";
                Hashtable ho = new Hashtable { 
                {
                    "DoorID",
                    data.DoorID
                },
                {
                    "ControlID",
                    data.ControlID
                },
                {
                    "EventTime",
                    data.Datetime
                },
                {
                    "EventType",
                    data.EventType
                },
                {
                    "PhotoFileName",
                    data.Snapfilename
                },
                {
                    "SaveTimeStamp",
                    data.SaveTimeStamp
                }
            };
                DBSys.Execute(sql, ho);
            }
            catch
            {
            }
        }

        /// <summary>
        /// An empty or null id returns every event type; the extra id column repeats EventID.
        /// </summary>
        public static ArrayList GetEventType(string id)
        {
            string sqlAdd = "select  *,EventID as id from TEventType ";
            Hashtable ht = new Hashtable();
            if (!string.IsNullOrEmpty(id))
            {
                sqlAdd = sqlAdd + " where EventID=@EventID";
                ht["EventID"] = id;
            }            
            return DBSys.Select(sqlAdd, ht);
        }

        public static ArrayList GetMapObjCardEvent(string where)
        {
            // where is appended as raw SQL inside parentheses after the fixed EventID>0 filter, so
            // it must be a complete boolean expression; rows come oldest first.
            string sqlAdd = "select EventID, EventTime,SaveTimeStamp, EmployeeID,EmpID,CardNo,AreaID, ControlID, DoorID,EventType, JobID,Reader,\r\n                            DeptID, EmployeeCode, EmployeeName,DeptName,JobName,eventid as id from VEventEmpOn where (EventID>0)";
            if (!string.IsNullOrEmpty(where))
            {
                sqlAdd = sqlAdd + " and (" + where + ")";
            }
            sqlAdd += " order by  EventTime ";
            return DBSys.Select(sqlAdd, null);
        }

        /// <summary>
        /// Each filter is added only when its key is present, and data itself is the parameter
        /// table; with neither key, GetFirstRec receives every row of the view.
        /// </summary>
        public static Hashtable GetCardEvent(Hashtable data)
        {
            string sqlAdd = "select *,eventid as id from VEventEmpOn where 1=1";
            if (data.Contains("ID"))
                sqlAdd += " and EventID=@ID";
            if (data.Contains("TimeStamp"))
                sqlAdd += " and SaveTimeStamp=@TimeStamp";
            ArrayList list = DBSys.Select(sqlAdd, data);
            return DBUtil.GetFirstRec(list);
        }

        /// <summary>
        /// Same pattern as GetCardEvent, against VAlarm.
        /// </summary>
        public static Hashtable GetAlarmEvent(Hashtable data)
        {
            string sqlAdd = "select *,eventid as id from VAlarm where 1=1";
            if (data.Contains("TimeStamp"))
            {
                sqlAdd += " and SaveTimeStamp=@TimeStamp";
            }
            if (data.Contains("ID"))
            {
                sqlAdd += " and EventID=@ID";
            }
            ArrayList list = DBSys.Select(sqlAdd, data);
            return DBUtil.GetFirstRec(list);
        }

        /// <summary>
        /// Does nothing when esd is null or IsESD is false. Otherwise it writes into rs the four
        /// measured values and the four results, each encoded with Hand, DHand, LeftShoes and
        /// RightShoes keys. It also writes the mode number and the whole encoded object. Clearing
        /// IsESD at the end makes a second call with the same object add nothing.
        /// </summary>
        public static void SetESDValues(Hashtable rs, APEsd esd)
        {
            if (esd == null)
            {
                return;
            }
            if (esd.IsESD)
            {
                Hashtable ho = new Hashtable { 
                { 
                    "Hand",
                    esd.HandValue
                },
                { 
                    "DHand",
                    esd.DHandValue
                },
                { 
                    "LeftShoes",
                    esd.LeftShoesValue
                },
                { 
                    "RightShoes",
                    esd.RightShoesValue
                }
            };
                rs["ESDResistance"] = APSystem.Encode(ho);
                ho = new Hashtable { 
                { 
                    "Hand",
                    esd.ResultHand
                },
                { 
                    "DHand",
                    esd.ResultDHand
                },
                { 
                    "LeftShoes",
                    esd.ResultLeftFoot
                },
                { 
                    "RightShoes",
                    esd.ResultRightFoot
                }
            };
                rs["ESDResult"] = APSystem.Encode(ho);
                rs["ESDMode"] = GetESDMode(esd.IsHand, esd.IsDHand, esd.IsLeftFoot, esd.IsRightFoot);
                rs["ESDValues"] = APExternal.Encode(esd);
                esd.IsESD = false;
            }
        }



        /// <summary>
        /// Maps ESDMode TestValue text to Number text; filled by GetESDMode only while empty and
        /// shared by every caller.
        /// </summary>
        private static Hashtable DataESDMode = new Hashtable();
        private static NewBaseLog ESDModeSetLog = new NewBaseLog("ESDModeSetLog", 2);

        /// <summary>
        /// A flag combination missing from the table makes the indexer return null, so ToString
        /// throws; the exception is logged and 0 returned. If the ESDMode table is empty, the cache
        /// stays empty and the table is queried again on every call.
        /// </summary>
        private static int GetESDMode(int Hand, int DHand, int LeftShoes, int RightShoes)
        {
            try
            {
                if (DataESDMode.Count == 0)
                {
                    var dt = GetESDMode();
                    foreach (DataRow item in dt.Rows)
                    {
                        DataESDMode[item["TestValue"].ToString()] = item["Number"].ToString();
                    }
                }

                // Flags are joined in a fixed order, so Hand 1, DHand 0, LeftShoes 1, RightShoes 1
                // looks up the key "1,0,1,1".
                var value = Hand.ToString() + "," + DHand.ToString() + "," + LeftShoes.ToString() + "," + RightShoes.ToString();
                ESDModeSetLog.SetLog(string.Format("DataESDMode:{0},value:{1}", DataESDMode.Count, value), false);

                var result = int.Parse(DataESDMode[value].ToString());
                return result;
            }
            catch (Exception ex)
            {
                ESDModeSetLog.SetLog(ex.ToString(), false);
            }
            return 0;
        }

        public static DataTable GetESDMode()
        {
            string sqlAdd = "SELECT * FROM ESDMode";
            DataTable dt = DBSys.Query(sqlAdd, null).Tables[0];
            return dt;
        }

        public static bool DeteleEvent(string FrmDate, string ToDate)
        {
            // BETWEEN includes both ends; null bounds are passed as empty strings.
            string sqlDel = "delete from TEvent WHERE EventTime BETWEEN @FrmDate AND @ToDate";
            Hashtable ht = new Hashtable();
            ht["FrmDate"] = FrmDate ?? "";
            ht["ToDate"] = ToDate ?? "";
            return DBSys.Execute(sqlDel, ht);
        }

        public static bool DeteleEventbyID(int id)
        {
            string sqlAdd = "delete from TEvent WHERE EventID=" + id.ToString() + "";
            return DBSys.Execute(sqlAdd, null);
        }

        public static bool EditEvent(string id, string date)
        {
            string sqlAdd = "update  TEvent set  EventTime=@EventTime where EventID=@EventID";
            Hashtable ht = new Hashtable();
            ht["EventTime"] = date;
            ht["EventID"] = id;
            return DBSys.Execute(sqlAdd, ht);
        }

        /// <summary>
        /// The strings are assigned to DateTime-typed parameters, so a value that cannot be
        /// converted fails when the query runs, not here; both bounds are inclusive.
        /// </summary>
        public static DataTable QueryEvent(string sTime, string eTime)
        {
            string sql = "SELECT * FROM TEvent WHERE EventTime BETWEEN @sTime AND @eTime ORDER BY EventTime ASC";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@sTime", SqlDbType.DateTime),
                new SqlParameter("@eTime", SqlDbType.DateTime)
            };
            parameters[0].Value = sTime;
            parameters[1].Value = eTime;
            return DBSys.QueryDataTable(sql, parameters);
        }

        public static DataTable QueryTimeInDoorEvent(string time, string cardNo)
        {
            // Returns EventType 11 events for the card strictly after time, each with its
            // controller name, newest first. The inner join drops events whose ControlID has no
            // TControl row.
            string sql = "SELECT a.EventID, a.EventTime, a.CardNo, a.ControlID, a.EventType, t.Name AS ControlName FROM (SELECT * FROM TEvent WHERE EventTime>@Time AND CardNo=@CardNo AND EventType=11)a JOIN TControl AS t ON t.ControlID = a.ControlID ORDER BY a.EventTime DESC";
            SqlParameter[] parameters = new SqlParameter[]
            {
                new SqlParameter("@CardNo", SqlDbType.NVarChar, 50),
                new SqlParameter("@Time", SqlDbType.NVarChar, 50)
            };
            parameters[0].Value = cardNo;
            parameters[1].Value = time ?? "";
            return DBSys.QueryDataTable(sql, parameters);
        }
    }
}
