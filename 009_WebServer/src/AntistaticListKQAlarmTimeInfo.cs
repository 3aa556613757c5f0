/*
 * Queries attendance records through Mediator for the requested range shifted back one day. It
 * optionally filters by department and job. It calls BulkCopyKQInfoNoThread with the condition
 * before QueryKQInfo runs with it.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Web;

namespace WebServer
{
    public class AntistaticListKQ : AntistaticListBase
    {
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            try
            {
                // SetParam is not called here, so STime, ETime, inDept and inJob must already be
                // present. A missing or unparsable value ends in the catch block.
                DateTime dt = DateTime.Parse(param["STime"].ToString());
                dt = dt.AddDays(-1);
                string FrmTime = dt.ToString(AcsTime.TimeLongFormat);
                dt = DateTime.Parse(param["ETime"].ToString());
                dt = dt.AddDays(-1);
                string ToTime = dt.ToString(AcsTime.TimeLongFormat);
                ArrayList conditionArr = new ArrayList();
                Hashtable condition = new Hashtable();
                // Dept and Job are only added to the condition when a real value, not "-1", was
                // chosen.
                if (param["inDept"].ToString() != "-1")
                {
                    condition["Dept"] = param["inDept"].ToString();
                }
                if (param["inJob"].ToString() != "-1")
                {
                    condition["Job"] = param["inJob"].ToString();
                }
                condition["FrmTime"] = FrmTime;
                condition["ToTime"] = ToTime;
                condition["UserID"] = 1;
                // The bulk copy runs before the query, which reads the same condition wrapped in a
                // list.
                Mediator.GetMediator().BulkCopyKQInfoNoThread(APExternal.Encode(condition));
                conditionArr.Add(condition);
                APPage appage = new APPage();
                appage.Size = 50000;
                appage.Userid = "1";
                Hashtable retData = Mediator.GetMediator().QueryKQInfo(APExternal.Encode(conditionArr), null, appage);
                return retData;
            }
            catch
            {
                // Any failure returns an empty Hashtable.
                return new Hashtable();
            }
        }
    }
}
