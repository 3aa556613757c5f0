/*
 * Handles the CalculateKQ interface call. It parses the JSON request, fills in a default period
 * and user, and runs the attendance calculation synchronously through the Mediator. It then
 * returns a one-row table echoing the period used. On error it sets mess and returns the empty
 * table.
 */
using System;
using System.Collections;
using System.Data;
using WebServer;

namespace UploadEvent
{
    /// <summary>
    /// 第三方接口 "CalculateKQ"：按 {FrmTime, ToTime, UserID} 计算考勤（Mediator.BulkCopyKQInfoNoThread，即 KQInfo），
    /// 返回一行 {Result, FrmTime, ToTime}
    /// </summary>
    public static class InterfaceBulkCopyKQInfo
    {
        public static DataTable BulkCopyKQInfo(string json, ref string mess)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Result", typeof(string));
            dt.Columns.Add("FrmTime", typeof(string));
            dt.Columns.Add("ToTime", typeof(string));
            Hashtable h = APExternal.Decode(json) as Hashtable;
            if (h == null)
            {
                mess = "json error";
                return dt;
            }
            // FrmTime defaults to midnight today. ToTime defaults to 23:59:59 on FrmTime's day,
            // taken as the next midnight minus one second.
            DateTime frm = APExternal.ToDate(h["FrmTime"], DateTime.Today);
            DateTime to = APExternal.ToDate(h["ToTime"], frm.Date.AddDays(1).AddSeconds(-1));
            // Equal times pass; only a ToTime before FrmTime is rejected.
            if (to < frm)
            {
                mess = "ToTime < FrmTime";
                return dt;
            }
            Hashtable p = new Hashtable();
            p["FrmTime"] = frm.ToString("yyyy-MM-dd HH:mm:ss");
            p["ToTime"] = to.ToString("yyyy-MM-dd HH:mm:ss");
            // A request without UserID is sent with "1".
            p["UserID"] = APExternal.ToString(h["UserID"], "1");
            Mediator.GetMediator().BulkCopyKQInfoNoThread(APExternal.Encode(p));
            dt.Rows.Add("1", p["FrmTime"], p["ToTime"]);
            mess = "";
            return dt;
        }
    }
}
