/*
 * Builds the live-event message for one stored event, broadcasts it to all clients, and passes a
 * summary to WXHandle. Missing employee, door or controller tables are replaced by empty ones, so
 * every lookup falls back to its default. The live-map filter loaded by LoadMMapFilter can stop
 * the message before anything is sent. GetDoorName is shared with CardEventMapHandle to pick a
 * door's entry or exit name.
 */
using System;
using System.Collections;
using System.Linq;

using WebServer.Map.MapItem.NewCountLabel.Model;
using WebServer.CardEventRecord;
using WebServer.ExternalData;
using WebServer.CardEventRecord.Model;
using WebServer.CardEventRecord.DAL;

namespace WebServer.CardEventRecord
{
    /// <summary>
    /// 将消息发送到界面
    /// </summary>
    public class CardEventUIMessage
    {
        /// <summary>
        /// 主地图筛选过滤
        /// </summary>
        static readonly MMapFilter MMapFilter = new MMapFilter();

        public static void LoadMMapFilter()
        {
            // Reads the filter text of the map filter named live and hands it to MMapFilter; an
            // absent Filter value becomes an empty string.
            Hashtable ht = APFilter.GetMapTypeOneFilter("live");
            MMapFilter.SetMapFilter(APExternal.ToString(ht["Filter"], ""));
        }

        public static void Send(WebServer.CardEventRecord.Model.MTEvent m, RAcsEvent rae)
        {
            Hashtable EmpData = m.EmpData;
            Hashtable DoorData = m.DoorData;
            Hashtable ControlData = m.ControlData;
            if (EmpData == null)
            {
                EmpData = new Hashtable();
            }
            if (DoorData == null)
            {
                DoorData = new Hashtable();
            }
            if (ControlData == null)
            {
                ControlData = new Hashtable();
            }
            // CustomColor and CustomBackground come from the RAcsEvent that AddMapHandle filled,
            // so Send has to run after it.
            Hashtable ds = new Hashtable()
            {
                {"ShowLive","true"},
                {"Snaps","" },
                {"Snapfilename","" },
                {"Vidoes","" },
                { "isAlarm",""},
                {"SaveTimeStamp",m.SaveTimeStamp},
                {"EventType" ,m.EventType},
                {"EventTypeStr" , MemoryTBHandle.EventType.GetCacheEventTypeString(m.EventType.ToString()) + m.Note},
                {"ControlID" ,m.ControlID },
                {"DoorID" , m.DoorID },
                {"JobID" ,APExternal.ToInt(EmpData["JobID"],0) },
                {"DeptID" ,APExternal.ToInt(EmpData["DeptID"],0) },
                {"EmployeeID" ,m.EmployeeID },
                {"CustomColor",rae.FrontColor },
                {"CustomBackground",rae.Background },
            };
            // ESD keys are added only when ESD values were parsed for the event; otherwise the
            // keys are absent rather than empty.
            if (m.ESDValues != null)
            {
                ds["HandValue"] = APExternal.ToString(m.ESDValues["HandValue"], "");
                ds["DHandValue"] = APExternal.ToString(m.ESDValues["DHandValue"], "");
                ds["LeftShoesValue"] = APExternal.ToString(m.ESDValues["LeftShoesValue"], "");
                ds["RightShoesValue"] = APExternal.ToString(m.ESDValues["RightShoesValue"], "");
            }

            ds["EmployeeName"] = APExternal.ToString(EmpData["EmployeeName"], "");
            ds["EmployeeCode"] = APExternal.ToString(EmpData["EmployeeCode"], "");
            ds["DeptName"] = APExternal.ToString(EmpData["DeptName"], "");
            ds["JobName"] = APExternal.ToString(EmpData["JobName"], "");
            ds["Note1"] = APExternal.ToString(EmpData["Note1"], "");
            ds["Note2"] = APExternal.ToString(EmpData["Note2"], "");
            //筛选对应控制器，不能筛选到的问题
            if (!MMapFilter.IsMapFilter(ds["EventType"].ToString(), ds["DeptID"].ToString(), ds["DoorID"].ToString(), ds["JobID"].ToString(), ds["EmployeeID"].ToString(), ds["ControlID"].ToString()))
            {
                // A filtered-out event returns here, so neither the broadcast nor WXHandle sees
                // it. For an unknown employee the filter is checked with IDs of 0.
                return;
            }

            string cardNoFormat = AcsSystem.GlobalAPConfig.CardNoFormat.DataModel.CardNoFormat;
            string cardNo = APExternal.ToString(EmpData["CardNo"], "");
            // The employee's stored card number takes priority, and the raw event number is used
            // only when the employee has none.
            if (cardNo == "")
            {
                cardNo = m.CardNo;
            }
            // Any CardNoFormat other than '0' puts the display form into the message, while cardNo
            // itself stays raw for WXHandle.
            ds["CardNo"] = cardNoFormat != "0" ? DBSys.Card2ShowStr(cardNo) : cardNo;
            ds["EventTime"] = m.EventTime.ToString(AcsSystem.AcsTime.TimeLongFormat);
            ds["Eventtime"] = ds["EventTime"].ToString();
            ds["Datetime"] = ds["EventTime"].ToString();

            ds["PhotoName"] = APExternal.ToString(EmpData["PhotoName"], "");
            ds["DoorName"] = GetDoorName(APExternal.ToString(DoorData["DoorName"], ""), m.Reader);
            ds["AreaName"] = APExternal.ToString(ControlData["AreaName"], "");
            // AddMapHandle sets URLPhotoFileName just before this, to either a new snapshot or the
            // path of an existing photo.
            ds["Snapfilename"] = APExternal.ToString(m.URLPhotoFileName, "");

            ds["ESDValues2"] = m.ESDValues;

            //将所有客户端的信息，发送消息到地图控件，添加到指定的地图上面去
            Mediator.GetMediator().SendAllToClient(Mediator.GetMediator().buildStr2Send("0", "Event", APExternal.Encode(ds)));

            //微信信息发送
            WXHandle.SendCardEventToUserTask(APExternal.ToString(EmpData["EmpID"], ""), cardNo, APExternal.ToString(EmpData["EmployeeName"], ""), ds["DoorName"].ToString(), ds["EventTypeStr"].ToString(),
                ds["EventTime"].ToString());

        }

        static bool IsJson(string DoorName)
        {
            // Any name containing both braces is treated as JSON, including a plain name that
            // happens to contain them.
            return DoorName.Contains("{") && DoorName.Contains("}");
        }
        /// <summary>
        /// 获取门的名称
        /// </summary>
        /// <param name="p"></param>
        /// <param name="Reader"></param>
        /// <returns></returns>
        public static string GetDoorName(string p, int Reader = 0)
        {
            // Example: {"In":"Gate in","Out":"Gate out"} gives 'Gate in' for Reader 0 and 'Gate
            // out' for any other reader value, not only 1. A plain name comes back unchanged
            // whatever the reader.
            if (IsJson(p))
            {
                Hashtable doorht = APExternal.ToHashtable(p);
                if (Reader == 0)
                {
                    return APExternal.ToString(doorht["In"], "");
                }
                else
                {
                    return APExternal.ToString(doorht["Out"], "");
                }
            }
            return p;
        }

    }
}
