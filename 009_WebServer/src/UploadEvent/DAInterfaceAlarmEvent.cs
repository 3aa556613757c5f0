/*
 * Reads alarm records from TAlarm within an inclusive time window, optionally limited to a
 * comma-separated list of alarm type numbers, and attaches the controller, door and event-type
 * names to each row.
 */
using System.Data;

namespace UploadEvent
{
    /// <summary>
    /// 报警事件
    /// </summary>
    public class DAInterfaceAlarmEvent
    {
        /// <summary>
        /// 查询报警事件
        /// </summary>
        /// <returns></returns>
        public DataTable QueryAlarmEvent(string strAlarmType, string sTime, string eTime)
        {
            string whereSQL = "";
            if (!string.IsNullOrEmpty(strAlarmType))
            {
                // Every item must parse as an integer; int.TryParse also allows surrounding spaces
                // and a sign. "1,3" gives " AND AlarmType IN(1,3)", while "1,x" or a trailing
                // comma as in "1," returns an empty table without querying.
                foreach (string item in strAlarmType.Split(','))
                {
                    int alarmType;
                    if (!int.TryParse(item, out alarmType))
                    {
                        return new DataTable();
                    }
                }
                whereSQL = " AND AlarmType IN(" + strAlarmType + ")";
            }
            string sql = @"SELECT a.EventID,CONVERT(VARCHAR(19),a.EventTime, 120) as EventTime, a.DoorID, a.ControlID, a.AlarmType,t.[Name] AS ControlName,t2.DoorName,tt.[Event] AS EventName
  FROM(SELECT  EventID, EventTime, DoorID, ControlID, AlarmType FROM TAlarm
               WHERE EventTime BETWEEN '" + SqlSafe(sTime) + "' AND '" + SqlSafe(eTime) + @"'" + whereSQL + @")a
               LEFT JOIN TControl t ON t.ControlID = a.ControlID
               LEFT JOIN TDoor t2 ON t2.DoorID = a.DoorID
               LEFT JOIN TEventType tt ON tt.EventID = a.AlarmType";
            DataTable dataTable = SQLHelper.QueryDataTable(sql);
            return dataTable;
        }

        /// <summary>
        /// Doubles each single quote so the time text stays inside its quoted literal; null becomes
        /// an empty string.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
