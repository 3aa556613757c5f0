/*
 * Manages the named entries in TKQTimeStand and lists the time fields attached to one of them. The
 * list, insert, rename and delete methods each run a single statement. GetTimeFieldList formats
 * the TKQTimeField rows of one stand into display strings ordered by Item.
 */
using System;
using System.Collections;

namespace WebServer
{
    public class TimeStand
    {
        private Mediator mediator;

        public TimeStand(Mediator _mediator)
        {
            mediator = _mediator;
        }
        public string GetTsList()
        {
            string sqlText = @"select TimeStandID,TimeStandName from TKQTimeStand";
            ArrayList al = DBSys.Select(sqlText, null);
            return APExternal.Encode(al);
        }
      
        public void InsertTimeStand(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            if (!ht.Contains("TimeStandID") || string.IsNullOrEmpty(ht["TimeStandID"].ToString()))
            {
                ht["TimeStandID"] = System.Guid.NewGuid().ToString();
            }
            string sqlText = @"insert into TKQTimeStand(TimeStandName,isAuto) values(@TimeStandName,@isAuto)";
            Hashtable fieldList = new Hashtable();
            fieldList["TimeStandName"] = ht["TimeStandName"];
            // isAuto is always bound as false for rows created here, and only the name comes from
            // the JSON.
            fieldList["isAuto"] = false;
            DBSys.Execute(sqlText, fieldList);
        }
        public void UpdateTimeStand(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            // ToString makes a missing TimeStandID throw before the update runs. The row to rename
            // is chosen by that id.
            var TimeStandID = ht["TimeStandID"].ToString();
            string sqlText = @"update TKQTimeStand set TimeStandName=@TimeStandName  where TimeStandID=@TimeStandID ";
            Hashtable fieldList = new Hashtable();
            fieldList["TimeStandName"] = ht["TimeStandName"];
            fieldList["TimeStandID"] = ht["TimeStandID"];
            DBSys.Execute(sqlText, fieldList);
        }
        public void DeleteTimeStand(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            string sqlText = @"delete TKQTimeStand where TimeStandID=@TimeStandID ";
            Hashtable fieldList = new Hashtable();
            // The id is read from the decoded JSON, and a missing TimeStandID throws at ToString
            // before the delete runs.
            fieldList["TimeStandID"] = ht["TimeStandID"].ToString();
            DBSys.Execute(sqlText, fieldList);
        }
        public string GetTimeFieldList(string TimeStandID)
        {
            // The inner query builds each window as "from-to" from style 24 time text and prefixes
            // the name with the Item number, so Item 2 named X becomes "2.X". The outer query
            // replaces a window with an empty string when its Enable flag is not 1.
            string sqlText = "SELECT a.TimeFieldID, a.FieldName,CASE WHEN a.Enable1=1 THEN a.Time1 ELSE '' END AS Time1,CASE WHEN a.Enable2=1 THEN a.Time2 ELSE '' END AS Time2,CASE WHEN a.Enable3=1 THEN a.Time3 ELSE '' END AS Time3,a.Item FROM (SELECT tf.TimeFieldID,(convert(VARCHAR,tf.Item)+'.'+tf.FieldName)AS FieldName,tf.Item,tf.Enable1,tf.Enable2, tf.Enable3,(convert(VARCHAR,tf.FrmTime1,24)+'-'+convert(VARCHAR,tf.ToTime1,24))AS Time1,(convert(VARCHAR,tf.FrmTime2,24)+'-'+convert(VARCHAR,tf.ToTime2,24))AS Time2,(convert(VARCHAR,tf.FrmTime3,24)+'-'+convert(VARCHAR,tf.ToTime3,24))AS Time3 FROM TKQTimeField tf WHERE tf.TimeStandID=@TimeStandID)a ORDER BY Item";
            Hashtable fieldList = new Hashtable();
            fieldList["TimeStandID"] = TimeStandID;
            ArrayList al = DBSys.Select(sqlText, fieldList);
            return APExternal.Encode(al);
        }
    }
}
