/*
 * Serves customized access-control pages and their data calls. Page actions return views under the
 * language prefix plus Customized/3/, and ajax passes the request's method name to MethodInvoke,
 * which runs the matching method here. The data methods query BLLCustomizedAcsVerification and
 * write the result straight to the response. The result is JSON, or an Excel file when otype is
 * "1"; the file is built from a header list and rows turned into Hashtables. For the in/out
 * export, AdjustmentData first turns code values into display text.
 */
using AcsBS.BLL;
using System.Collections;
using System.Data;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class CustomizedController : Controller
    {
        /// <summary>
        /// Set from the session in ajax just before dispatch; other actions see the empty default.
        /// </summary>
        string LoginUserID = "";
        string WebPower = "";
        public string Folder = "Customized/";

        //增加 log 查询报表 2020年6月10日
        public ActionResult AcsBlacklist()
        {
            return View(APExternal.currLan + this.Folder + "3/AcsBlacklist.cshtml");
        }

        public ActionResult AcsInOutRecordShow()
        {
            return View(APExternal.currLan + this.Folder + "3/AcsInOutRecordShow.cshtml");
        }
        public ActionResult QueryAcsInOutRecordList()
        {
            return View(APExternal.currLan + this.Folder + "3/QueryAcsInOutRecordList.cshtml");
        }

        /// <summary>
        /// Entry point for data calls. The request's method parameter names the method to run, and
        /// the session user, WebPower and the response are passed to MInvoke along with it. The
        /// empty string returned adds nothing to the output MInvoke writes.
        /// </summary>
        public string ajax()
        {
            this.LoginUserID = APExternal.ToString(base.Session["UserID"], "");
            this.WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, this.LoginUserID, this.WebPower, base.Request["method"], base.Response, true);
            return "";
        }
        public void QueryACSBlacklist()//查询黑名单
        {
            string key = APExternal.ToString(base.Request["key"], "");
            string otype= APExternal.ToString(base.Request["otype"], "");
            // The key filter goes to the query unchanged; a null table writes an empty body, not
            // an empty JSON array.
            DataTable dataTable = BLLCustomizedAcsVerification.QueryACSBlacklist(key);
            if (dataTable == null)
            {
                base.Response.Write("");
            }
            else if (otype == "1")
            {
                ArrayList arrayList = APExternal.DataTableToListHashtable2(dataTable);
                ArrayList queryAcsInOutRecordListdataTableHeader = this.GetQueryACSBlacklistTableHeader();
                // The export file name is "ACSBlack" followed by the current time as 14 digits in
                // yyyyMMddHHmmss form.
                new DaReport().ExportExcel(base.Response, queryAcsInOutRecordListdataTableHeader, arrayList, "ACSBlack" + System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                base.Response.Write(APExternal.Encode(dataTable));
            }
        }

        public void DeleteACSBlacklist()//删除黑名单
        {
            string empidList = APExternal.ToString(base.Request["empidList"], "");
            // empidList is passed as one string, and the integer the BLL returns is written as the
            // reply.
            int num = BLLCustomizedAcsVerification.DeleteACSBlacklist(empidList);
            base.Response.Write(num);
        }

        public void QueryAcsInOutRecord()
        {
            // Passes null as the query argument.
            base.Response.Write(BLLCustomizedAcsVerification.QueryAcsInOutRecord(null));
        }

        public void QueryAcsInOutRecordListdata()
        {
            string data = APExternal.ToString(base.Request["data"], "");
            string otype = APExternal.ToString(base.Request["otype"], "");
            // data is a JSON object of query filters, decoded once and used by both branches.
            Hashtable hashtable = APExternal.Decode(data) as Hashtable;
            if (otype == "1")
            {
                // For export, the paging keys are overwritten with 1 and 10000, so the export does
                // not follow the page the user is viewing.
                hashtable["pageIndex"] = 1;
                hashtable["totalPager"] = 10000;
                Hashtable hashtable2 = BLLCustomizedAcsVerification.QueryAcsInOutRecordList(hashtable);
                // Only the "data" entry of the result is exported, and it must be a DataTable for
                // the conversion below.
                DataTable dataTable = hashtable2["data"] as DataTable;
                ArrayList arrayList = AdjustmentData(APExternal.DataTableToListHashtable2(dataTable));
                ArrayList queryAcsInOutRecordListdataTableHeader = this.GetQueryAcsInOutRecordListdataTableHeader();
                new DaReport().ExportExcel(base.Response, queryAcsInOutRecordListdataTableHeader, arrayList, System.DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                Hashtable hashtable3 = BLLCustomizedAcsVerification.QueryAcsInOutRecordList(hashtable);
                base.Response.Write(APExternal.Encode(hashtable3));
            }

        }

        //从设备获取门禁名称列表
        public void QueryDoorNameList()
        {
            base.Response.Write(BLLCustomizedAcsVerification.QueryDoorNameList());
        }


        public void CreateExcel_t(System.Web.HttpResponseBase response, System.Data.DataTable dt, string FileName)
        {
        }

        /// <summary>
        /// Each entry pairs display text with a field name. The fields must match the column names
        /// of the rows returned by QueryAcsInOutRecordList.
        /// </summary>
        private ArrayList GetQueryAcsInOutRecordListdataTableHeader()
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(GetHeader("编号", "EmployeeCode", ""));
            arrayList.Add(GetHeader("名称", "EmployeeName", ""));
            arrayList.Add(GetHeader("性别", "Sex", ""));
            arrayList.Add(GetHeader("电话", "Phone", ""));
            arrayList.Add(GetHeader("地址", "Home", ""));
            arrayList.Add(GetHeader("部门", "DeptName", ""));
            arrayList.Add(GetHeader("出门时间", "STime", ""));
            arrayList.Add(GetHeader("进门时间", "ETime", ""));
            arrayList.Add(GetHeader("状态", "JudgeResult", ""));
            return arrayList;
        }

        /// <summary>
        /// Columns for the blacklist export; the fields must match the columns of the blacklist
        /// query's DataTable.
        /// </summary>
        private ArrayList GetQueryACSBlacklistTableHeader()
        {
            ArrayList arrayList = new ArrayList();
            arrayList.Add(GetHeader("编号", "EmployeeCode", ""));
            arrayList.Add(GetHeader("姓名", "EmployeeName", ""));
            arrayList.Add(GetHeader("电话", "Phone", ""));
            arrayList.Add(GetHeader("出门", "SDoorName", ""));
            arrayList.Add(GetHeader("出门时间", "STime", ""));
            arrayList.Add(GetHeader("进门", "EDoorName", ""));
            arrayList.Add(GetHeader("进门时间", "ETime", ""));
            return arrayList;
        }

        //调整数据   2020年6月13日 校验报表 状态
        private ArrayList AdjustmentData(ArrayList arrayList)
        {
            // Changes each row Hashtable in place and returns the same list.
            foreach (Hashtable hashtable in arrayList)
            {
                // A Sex of 0, or one that fails to convert and falls back to 0, gets the first
                // label; any other number, such as 1, gets the second.
                hashtable["Sex"] = (APExternal.ToInt(hashtable["Sex"], 0) == 0) ? "男" : "女";
                string verificationType = APExternal.ToString(hashtable["JudgeResult"],"");//校验结果 1 正常，2异常，3超时
                string verificationString = "";
                // JudgeResult "1", "2" and "3" map to display text; any other value, including an
                // empty one, becomes an empty string.
                switch (verificationType)
                {
                    case "1":
                        verificationString = "正常";
                        break;
                    case "2":
                        verificationString = "异常";
                        break;
                    case "3":
                        verificationString = "超时";
                        break;
                }
                hashtable["JudgeResult"] = verificationString;
            }
            return arrayList;
        }

        /// <summary>
        /// Builds one export column description; value defaults to empty.
        /// </summary>
        private Hashtable GetHeader(string header, string field, string value = "")
        {
            Hashtable hashtable = new Hashtable();
            hashtable["header"] = header;
            hashtable["field"] = field;
            hashtable["value"] = value;
            return hashtable;
        }
    }
}
