/*
 * Reads and writes the one settings row of TKQOption. GetKQOption selects every option column with
 * no filter, takes the first record and returns it encoded as a string. SaveOption decodes a JSON
 * string into a hashtable and writes each value back into the row whose KQSumID is 1.
 */
using AcsSystem;
using System.Collections;

namespace WebServer
{
    public class KQOption
    {
        private Mediator mediator;

        public KQOption(Mediator _mediator)
        {
            mediator = _mediator;
        }

        public string GetKQOption()
        {
            string sqlText = @"SELECT KQSumID,WorkUnit,JBUnit,KGUnit,QJUnit,CCUnit,WorkFrmStand,
                    JBFrmStand,Work_CDZT,JB_CDZT,DayofStand,WorkIncJB,DayofMinute,WKTDecHalf,
                    JBTDecHalf,KGTDecHalf,QJDecHalf,CHCDecHalf  FROM TKQOption";
            // With no WHERE clause every row is selected, so the record returned is whichever one
            // DBUtil.GetFirstRec takes from the full list.
            ArrayList al = DBSys.Select(sqlText, null);
            Hashtable ht = DBUtil.GetFirstRec(al);
            return APExternal.Encode(ht);
        }

        public void SaveOption(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            string sqlText;
            Hashtable fieldList = new Hashtable();
             
            sqlText = @"UPDATE TKQOption SET WorkUnit = @WorkUnit,JBUnit = @JBUnit,KGUnit = @KGUnit,
                    QJUnit = @QJUnit,CCUnit = @CCUnit,WorkFrmStand = @WorkFrmStand,JBFrmStand = @JBFrmStand,
                    Work_CDZT = @Work_CDZT,JB_CDZT = @JB_CDZT,DayofStand = @DayofStand,WorkIncJB = @WorkIncJB,
                    DayofMinute = @DayofMinute,WKTDecHalf = @WKTDecHalf,JBTDecHalf = @JBTDecHalf,
                    KGTDecHalf = @KGTDecHalf,QJDecHalf = @QJDecHalf,CHCDecHalf = @CHCDecHalf WHERE KQSumID=@KQSumID";
            // The key is fixed, so only the row with KQSumID 1 is changed. If that row is absent,
            // the UPDATE touches nothing and no row is inserted.
            fieldList["KQSumID"] = 1;//设置唯一值
            fieldList["WorkUnit"] = ht["WorkUnit"];
            fieldList["JBUnit"] = ht["JBUnit"];
            fieldList["KGUnit"] = ht["KGUnit"];
            fieldList["QJUnit"] = ht["QJUnit"];
            fieldList["CCUnit"] = ht["CCUnit"];
            // Only this column goes through ToBooleanValueInt. Every other value is bound exactly
            // as it came from the JSON, and a key missing from the JSON is bound as null because
            // the Hashtable indexer returns null for it.
            fieldList["WorkFrmStand"] = APExternal.ToBooleanValueInt(ht["WorkFrmStand"]);
            fieldList["JBFrmStand"] = ht["JBFrmStand"];
            fieldList["Work_CDZT"] = ht["Work_CDZT"];
            fieldList["JB_CDZT"] = ht["JB_CDZT"];
            fieldList["DayofStand"] = ht["DayofStand"];
            fieldList["WorkIncJB"] = ht["WorkIncJB"];
            fieldList["DayofMinute"] = ht["DayofMinute"];
            fieldList["WKTDecHalf"] = ht["WKTDecHalf"];
            fieldList["JBTDecHalf"] = ht["JBTDecHalf"];
            fieldList["KGTDecHalf"] = ht["KGTDecHalf"];
            fieldList["QJDecHalf"] = ht["QJDecHalf"];
            fieldList["CHCDecHalf"] = ht["CHCDecHalf"];
            DBSys.Execute(sqlText, fieldList);
        }
    }
}
