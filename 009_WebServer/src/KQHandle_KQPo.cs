/*
 * Stores rule records in TKQPo and reads them back through the VTKQRuleBindObject view. SavePo
 * inserts or updates depending on the _state field of the incoming JSON, and RemovePo deletes by
 * KQPoID. Three readers return a sorted page, a single record, or every record bound to one ID and
 * KQObject, each encoded as a string. QueryStrKQPo reuses SearchKQPo's encoded output and decodes
 * it again. It then turns the numeric and flag columns into one comma-separated sentence built
 * from localized labels in the TKQRuleList group.
 */
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace WebServer
{
    /// <summary>
    /// 考勤规则
    /// </summary>
    public class KQPo
    {
        private Mediator mediator;

        public KQPo(Mediator _mediator)
        {
            mediator = _mediator;
        }

        public void SavePo(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            string sqlText;
            Hashtable fieldList = new Hashtable();
            // Any _state other than "edit", including an empty one, takes the insert path. A JSON
            // without _state makes ToString throw before any SQL runs.
            if (!ht["_state"].ToString().Equals("edit"))
            {
                //新增
                fieldList["KQPoID"] = Guid.NewGuid().ToString();
                sqlText = @"INSERT INTO TKQPo(PoName,KQObject,ID,BeginDate,EndDate,
                        CD_MM,JBCD_MM,JRCD_MM,EvCanCD,CDAsKG_MM,ZT_MM,JBZT_MM,
                        JRZT_MM,EvCanZT,ZTAsKG_MM,CanKG,JBCanKG,JRCanKG,NotFullAsKG,
                        EVCanKG,BeforeAsJB,AfterAsJB,NotWTAsJB,HldAsJB,EvAsJB,HldAsWorkDay)
                        VALUES(@PoName,@KQObject,@ID,@BeginDate,@EndDate,@CD_MM,@JBCD_MM,
                        @JRCD_MM,@EvCanCD,@CDAsKG_MM,@ZT_MM,@JBZT_MM,@JRZT_MM,@EvCanZT,
                        @ZTAsKG_MM,@CanKG,@JBCanKG,@JRCanKG,@NotFullAsKG,@EVCanKG,@BeforeAsJB,
                        @AfterAsJB,@NotWTAsJB,@HldAsJB,@EvAsJB,@HldAsWorkDay)";
            }
            else
            {
                //编辑
                sqlText = @"UPDATE TKQPo SET PoName=@PoName,KQObject=@KQObject,ID=@ID,
                        BeginDate=@BeginDate,EndDate=@EndDate,CD_MM=@CD_MM,JBCD_MM=@JBCD_MM,
                        JRCD_MM=@JRCD_MM,EvCanCD=@EvCanCD,CDAsKG_MM=@CDAsKG_MM,ZT_MM=@ZT_MM,
                        JBZT_MM=@JBZT_MM,JRZT_MM=@JRZT_MM,EvCanZT=@EvCanZT,ZTAsKG_MM=@ZTAsKG_MM,
                        CanKG=@CanKG,JBCanKG=@JBCanKG,JRCanKG=@JRCanKG,NotFullAsKG=@NotFullAsKG,
                        EVCanKG=@EVCanKG,BeforeAsJB=@BeforeAsJB,AfterAsJB=@AfterAsJB,NotWTAsJB=@NotWTAsJB,
                        HldAsJB=@HldAsJB,EvAsJB=@EvAsJB,HldAsWorkDay=@HldAsWorkDay WHERE KQPoID=@KQPoID";
                // In edit mode the KQPoID from the JSON selects the row to update. All the other
                // columns are bound the same way in both modes.
                fieldList["KQPoID"] = ht["KQPoID"];
            }
            fieldList["PoName"] = ht["PoName"];
            fieldList["KQObject"] = ht["KQObject"];
            fieldList["ID"] = ht["ID"];
            // The date is parsed, reformatted with AcsTime.TimeShortFormat and given a fixed "
            // 00:00:00" suffix. A missing or unparsable BeginDate or EndDate therefore throws here
            // and nothing is written.
            fieldList["BeginDate"] = DateTime.Parse(ht["BeginDate"].ToString()).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
            fieldList["EndDate"] = DateTime.Parse(ht["EndDate"].ToString()).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
            fieldList["CD_MM"] = ht["CD_MM"];
            fieldList["JBCD_MM"] = ht["JBCD_MM"];
            fieldList["JRCD_MM"] = ht["JRCD_MM"];
            fieldList["EvCanCD"] = ht["EvCanCD"];
            fieldList["CDAsKG_MM"] = ht["CDAsKG_MM"];
            fieldList["ZT_MM"] = ht["ZT_MM"];
            fieldList["JBZT_MM"] = ht["JBZT_MM"];
            fieldList["JRZT_MM"] = ht["JRZT_MM"];
            fieldList["EvCanZT"] = ht["EvCanZT"];
            fieldList["ZTAsKG_MM"] = ht["ZTAsKG_MM"];
            // Most flag columns are normalized to 1 or 0 from whatever APExternal.ToBoolean
            // accepts. The minute columns above and BeforeAsJB, AfterAsJB and NotWTAsJB below are
            // bound as the raw JSON values.
            fieldList["CanKG"] = APExternal.ToBoolean(ht["CanKG"])?1:0;
            fieldList["JBCanKG"] = APExternal.ToBoolean(ht["JBCanKG"]) ? 1 : 0;
            fieldList["JRCanKG"] = APExternal.ToBoolean(ht["JRCanKG"]) ? 1 : 0;
            fieldList["NotFullAsKG"] = APExternal.ToBoolean(ht["NotFullAsKG"]);
            fieldList["EVCanKG"] = APExternal.ToBoolean(ht["EVCanKG"]) ? 1 : 0;
            fieldList["BeforeAsJB"] = ht["BeforeAsJB"];
            fieldList["AfterAsJB"] = ht["AfterAsJB"];
            fieldList["NotWTAsJB"] = ht["NotWTAsJB"];
            fieldList["HldAsJB"] = APExternal.ToBoolean(ht["HldAsJB"]) ? 1 : 0;
            fieldList["EvAsJB"] = APExternal.ToBoolean(ht["EvAsJB"]) ? 1 : 0;
            fieldList["HldAsWorkDay"] = APExternal.ToBoolean(ht["HldAsWorkDay"]) ? 1 : 0;
            DBSys.Execute(sqlText, fieldList);
        }


        public void RemovePo(string id)
        {
            // Deletes the rows matching the given KQPoID. An id with no match deletes no rows.
            string sqlText = @"delete from TKQPo where KQPoID=@KQPoID";
            Hashtable fieldlist = new Hashtable();
            fieldlist["KQPoID"] = id;
            DBSys.Execute(sqlText, fieldlist);
        }

        /**
 * 考勤规则分页
 * */
        public string GetKQPo(APPage page)
        {
            string sqlText = @"SELECT TID,KQPoID,PoName,KQObject,ID,BeginDate,EndDate,CD_MM,JBCD_MM,JRCD_MM,EvCanCD,CDAsKG_MM,ZT_MM,JBZT_MM,JRZT_MM,
                    EvCanZT,ZTAsKG_MM,CanKG,JBCanKG,JRCanKG,NotFullAsKG,EVCanKG,BeforeAsJB,AfterAsJB,NotWTAsJB,HldAsJB,EvAsJB,HldAsWorkDay
                     FROM VTKQRuleBindObject where 1=1";
            Hashtable fieldList = new Hashtable();
            if (!string.IsNullOrEmpty(page.Key))
            {
                sqlText += " and ((PoName  like  @Key))";
                // The key is bound as a parameter wrapped in %, so LIKE matches it anywhere in
                // PoName. For example, key "abc" becomes "%abc%".
                fieldList["Key"] = "%" + page.Key + "%";
            }

            // Sorting and paging are left to DBUtil helpers: KQPoID is passed to GetsortOrder as
            // the sort-column argument, and GetSelectRs shapes the rows with the page object.
            sqlText = DBUtil.GetsortOrder(sqlText, page, "KQPoID");
            ArrayList al = DBSys.Select(sqlText, fieldList);
            Hashtable ht = DBUtil.GetSelectRs(al, page);
            return APExternal.Encode(ht);
        }
        /// <summary>
        /// 用ID查找考勤规则
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string SearchKQPo(string id)
        {
            string sqlText = @"SELECT TID,KQPoID,PoName,KQObject,ID,BeginDate,EndDate,CD_MM,JBCD_MM,JRCD_MM,EvCanCD,CDAsKG_MM,ZT_MM,JBZT_MM,JRZT_MM,
                    EvCanZT,ZTAsKG_MM,CanKG,JBCanKG,JRCanKG,NotFullAsKG,EVCanKG,BeforeAsJB,AfterAsJB,NotWTAsJB,HldAsJB,EvAsJB,HldAsWorkDay
                     FROM VTKQRuleBindObject where 1=1";
            Hashtable fieldList = new Hashtable();
            // An empty or null id adds no filter. The select then spans the whole view, and the
            // returned record is taken from all rows by DBUtil.GetFirstRec.
            if (!string.IsNullOrEmpty(id))
            {
                sqlText += " and KQPoID =@KQPoID";
                fieldList["KQPoID"] = id;
            }
            ArrayList al = DBSys.Select(sqlText, fieldList);
            Hashtable ht = DBUtil.GetFirstRec(al);
            return APExternal.Encode(ht);
        }
        /// <summary>
        /// 查找考勤规则，Datatable返回
        /// </summary>
        /// <param name="id"></param>
        /// <param name="KQObject"></param>
        /// <returns></returns>
        public string QueryKQPoList(string id, string KQObject)
        {
            // The dates are converted to text on the server with the style code
            // AcsTime.SqlShortFormatType, which is concatenated into the SQL rather than bound.
            // The rows are ordered by BeginDate descending.
            string sqlText = @"SELECT TID,KQPoID,PoName,KQObject,ID,CONVERT(varchar(100), BeginDate, "+AcsTime.SqlShortFormatType+ ")AS BeginDate,CONVERT(varchar(100), EndDate, "+ AcsTime.SqlShortFormatType + ")AS EndDate,CD_MM,JBCD_MM,JRCD_MM,EvCanCD,CDAsKG_MM,ZT_MM,JBZT_MM,JRZT_MM,"+
                    "EvCanZT,ZTAsKG_MM,CanKG,JBCanKG,JRCanKG,NotFullAsKG,EVCanKG,BeforeAsJB,AfterAsJB,NotWTAsJB,HldAsJB,EvAsJB,HldAsWorkDay"+
                     " FROM VTKQRuleBindObject where ID=@ID and KQObject=@KQObject ORDER BY BeginDate desc";
            Hashtable fieldList = new Hashtable();
            fieldList["ID"] = id;
            fieldList["KQObject"] = KQObject;
            // DBSys.Query returns a DataSet and its first table is encoded whole, so every
            // matching row comes back, not a single record.
            DataTable dt = DBSys.Query(sqlText, fieldList).Tables[0];
            return APExternal.Encode(dt);
        }

        /// <summary>
        /// 带自然语言的结构返回考勤规则，主要用于人员描述规则定义
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string QueryStrKQPo(string id)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The record is fetched through SearchKQPo and decoded back into a hashtable. An empty
            // id here therefore also falls through to SearchKQPo's unfiltered query.
            string sqlText = SearchKQPo(id);
            Hashtable ht = APExternal.ToHashtable(sqlText);
            string KQRuleList = "TKQRuleList";
            // The labels come from the TKQRuleList group. strMinute follows each minute count, and
            // strBefore or strAfter closes the threshold phrases built below.
            string strMinute = AcsLanguage.ChangeLang.GetBackstageString("minute", KQRuleList);
            string strBefore = AcsLanguage.ChangeLang.GetBackstageString("value1", KQRuleList);
            string strAfter = AcsLanguage.ChangeLang.GetBackstageString("value1", KQRuleList);
            // An empty hashtable means no record came back, so an empty string is returned before
            // any column is read.
            if (ht.Count == 0) return "";
            // Each minute column follows one pattern. Zero or less adds nothing, 99 adds only its
            // label, and any other positive value adds the label, the number and the minute label.
            // For example, CD_MM 10 appends "," + label + "10 " + minute. A null column converts
            // to 0 and is skipped.
            if (Convert.ToInt32(ht["CD_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("CD_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["CD_MM"]) == 99))
                {
                    stringBuilder.Append(ht["CD_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["JBCD_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JBCD_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["JBCD_MM"]) == 99)) {
                    stringBuilder.Append(ht["JBCD_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["JRCD_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JRCD_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["JRCD_MM"]) == 99)) {
                    stringBuilder.Append(ht["JRCD_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["EvCanCD"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("EvCanCD", KQRuleList));
                if (!(Convert.ToInt32(ht["EvCanCD"]) == 99)) {
                    stringBuilder.Append(ht["EvCanCD"]?.ToString() + " " + strMinute);
                }
            }
            // The CDAsKG_MM and ZTAsKG_MM blocks reverse the text. A value of 99 uses the column's
            // own label alone, while another positive value uses the CD or ZT label, the minutes
            // and strAfter. For example, 30 gives "," + CD label + " 30 " + minute + " " +
            // strAfter.
            if (Convert.ToInt32(ht["CDAsKG_MM"]) > 0)
            {
                if (Convert.ToInt32(ht["CDAsKG_MM"]) == 99)
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("CDAsKG_MM", KQRuleList));
                }
                else
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("CD", KQRuleList) + " " + ht["CDAsKG_MM"]?.ToString() + " " + strMinute + " " + strAfter);
                }
            }
            if (Convert.ToInt32(ht["ZT_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("ZT_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["ZT_MM"]) == 99)) {
                    stringBuilder.Append(ht["ZT_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["JBZT_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JBZT_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["JBZT_MM"]) == 99)) {
                    stringBuilder.Append(ht["JBZT_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["JRZT_MM"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JRZT_MM", KQRuleList));
                if (!(Convert.ToInt32(ht["JRZT_MM"]) == 99)) {
                    stringBuilder.Append(ht["JRZT_MM"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["EvCanZT"]) > 0)
            {
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("EvCanZT", KQRuleList));
                if (!(Convert.ToInt32(ht["EvCanZT"]) == 99)) {
                    stringBuilder.Append(ht["EvCanZT"]?.ToString() + " " + strMinute);
                }
            }
            if (Convert.ToInt32(ht["ZTAsKG_MM"]) > 0)
            {
                if (Convert.ToInt32(ht["ZTAsKG_MM"]) == 99)
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("ZTAsKG_MM", KQRuleList));
                }
                else
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("ZT", KQRuleList) + " " + ht["ZTAsKG_MM"]?.ToString() + " " + strMinute + " " + strAfter);
                }
            }

            // Flag columns add their label only when greater than zero, so a stored 1 shows the
            // phrase and a 0 omits it.
            if (Convert.ToInt32(ht["CanKG"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("CanKG", KQRuleList));
            if (Convert.ToInt32(ht["JBCanKG"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JBCanKG", KQRuleList));
            if (Convert.ToInt32(ht["JRCanKG"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("JRCanKG", KQRuleList));
            if (Convert.ToInt32(ht["NotFullAsKG"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("NotFullAsKG", KQRuleList));
            if (Convert.ToInt32(ht["EVCanKG"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("EVCanKG", KQRuleList));
            // The BeforeAsJB, AfterAsJB and NotWTAsJB blocks use the same 99 rule. They use the
            // TQ, YC and FSBSJSB labels with the minutes and strBefore as the closing word.
            if (Convert.ToInt32(ht["BeforeAsJB"]) > 0)
            {
                if (Convert.ToInt32(ht["BeforeAsJB"]) == 99)
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("BeforeAsJB", KQRuleList));
                }
                else
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("TQ", KQRuleList) + " " + ht["BeforeAsJB"]?.ToString() + " " + strMinute + " " + strBefore);
                }
            }
            if (Convert.ToInt32(ht["AfterAsJB"]) > 0)
            {
                if (Convert.ToInt32(ht["AfterAsJB"]) == 99)
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("AfterAsJB", KQRuleList));
                }
                else
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("YC", KQRuleList) + " " + ht["AfterAsJB"]?.ToString() + " " + strMinute + " " + strBefore);
                }
            }
            if (Convert.ToInt32(ht["NotWTAsJB"]) > 0)
            {
                if (Convert.ToInt32(ht["NotWTAsJB"]) == 99)
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("NotWTAsJB", KQRuleList));
                }
                else
                {
                    stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("FSBSJSB", KQRuleList) + " " + ht["NotWTAsJB"]?.ToString() + " " + strMinute + " " + strBefore);
                }
            }
            if (Convert.ToInt32(ht["HldAsJB"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("HldAsJB", KQRuleList));
            if (Convert.ToInt32(ht["EvAsJB"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("EvAsJB", KQRuleList));
            if (Convert.ToInt32(ht["HldAsWorkDay"]) > 0)
                stringBuilder.Append("," + AcsLanguage.ChangeLang.GetBackstageString("HldAsWorkDay", KQRuleList));
            // Every appended part starts with a comma, so Substring(1) drops only the leading one.
            // For example, parts ",A" and ",B" give "A,B".
            if (stringBuilder.ToString().Length > 0)
            {
                return stringBuilder.ToString().Substring(1);
            }
            else return "";
        }
    }
}
