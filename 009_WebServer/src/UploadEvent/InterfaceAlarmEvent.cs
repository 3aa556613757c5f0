/*
 * Handles alarm-event queries from the external interface. QueryAlarmEvent binds the request JSON
 * to a private model and checks that both the start and end times are present. It turns the
 * optional list of alarm types into a comma-separated string and reformats both times before
 * passing them to the data-access query. When input is missing or invalid it returns an empty
 * table, so the caller always gets a table back.
 */
using AcsSystem;
using System;
using System.Data;
using System.Windows.Forms;
using WebServer;

namespace UploadEvent
{
    public class InterfaceAlarmEvent
    {
        private readonly DAInterfaceAlarmEvent dal = new DAInterfaceAlarmEvent();
        string PhotoPath = AppDomain.CurrentDomain.BaseDirectory;
        NewBaseLog log = new NewBaseLog("InterfaceAlarmEvent", 2);
        /// <summary>
        /// Returns the rows from the data-access layer, or an empty table. Missing STime or ETime
        /// sets mess. Unparseable times or JSON end in the catch block, which logs the error and
        /// leaves mess unchanged.
        /// </summary>
        public DataTable QueryAlarmEvent(string json, ref string mess)
        {
            try
            {
                var dataModel = JSON.JsonToModel<DataModel>(json);
                if (string.IsNullOrEmpty(dataModel.STime) ||  string.IsNullOrEmpty(dataModel.ETime))
                {
                    mess = "提供的参数不全";
                    return new DataTable();
                }

                // DateTime.Parse throws on unreadable text, and that goes to the catch below.
                // Parsing first and reformatting with AcsTime.TimeLongFormat means the query
                // always gets one fixed time layout, whatever layout the caller sent.
                var stime = DateTime.Parse(dataModel.STime);
                var etime = DateTime.Parse(dataModel.ETime);
                System.Text.StringBuilder AlarmTypeList = new System.Text.StringBuilder();
                // Builds "3,5," from the array [3,5]. A null or empty array leaves the builder
                // empty, so the query gets "" for the alarm types.
                if (dataModel.AlarmTypeList!=null && dataModel.AlarmTypeList.Length>0)
                {
                    foreach (int item in dataModel.AlarmTypeList)
                    {
                        AlarmTypeList.Append(String.Format("{0},", item));
                    }
                }
                var alarmtypelist = AlarmTypeList.ToString();
                // Strips the trailing comma: "3,5," becomes "3,5". The guard skips this on an
                // empty string, where Substring would get a length of -1.
                if (!string.IsNullOrEmpty(alarmtypelist))
                {
                    alarmtypelist=alarmtypelist.Substring(0, alarmtypelist.Length - 1);
                }
                return dal.QueryAlarmEvent(alarmtypelist,stime.ToString(AcsTime.TimeLongFormat), etime.ToString(AcsTime.TimeLongFormat));
            }
            catch(Exception ex)
            {
                log.SetLog(ex.ToString(), true);
                return new DataTable();
            }
        }

        private class DataModel
        {
            public int[] AlarmTypeList { get; set; }
            public string STime { get; set; }
            public string ETime { get; set; }
        }
    }
}
