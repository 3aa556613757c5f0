/*
 * Edits the rows of TKQTimeField. Each row carries an Item number, up to three from/to windows and
 * per-window flags, and belongs to one TimeStandID. The paged reader filters by a comma-separated
 * list of stand ids and a name key, and the single reader returns one record. SaveTimeStandField
 * inserts or updates from JSON depending on _state. Removal acts on one row, and reordering goes
 * through the TimeFieldNodeMove stored procedure.
 */
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace WebServer
{
    public class TimeStandField
      {
        private Mediator mediator;

      public TimeStandField(Mediator _mediator)
        {
            mediator = _mediator;
        }
        public string GetTimeStandField(APPage page, string Select)
        {
            string sqlText = @"select TimeFieldID, TimeStandID,Item,FieldName,FrmTime1,
                  ToTime1,FrmTime2,ToTime2,FrmTime3,ToTime3,Enable1,Enable2,
                  Enable3,JB1,JB2,JB3,Ev1,Ev2,Ev3,Only2,before1,before2,before3,
                  After1,After2,After3,IsnotWorkDay,AsField1,ASJBDay, TimeFieldID as id from TKQTimeField where 1=1";
            Hashtable fieldList = new Hashtable();
            if (!string.IsNullOrEmpty(Select))
            {
                // Each comma-separated id becomes its own numbered parameter, trimmed of spaces
                // and then single quotes, so the ids are bound rather than pasted into the SQL.
                // For example, "'a', 'b'" binds @TimeStandID0='a' and @TimeStandID1='b' and adds
                // "in(@TimeStandID0,@TimeStandID1)".
                string[] ids = Select.Split(',');
                string[] names = new string[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    names[i] = "@TimeStandID" + i;
                    fieldList["TimeStandID" + i] = ids[i].Trim().Trim('\'');
                }
                sqlText += " and (TimeStandID in(" + string.Join(",", names) + "))";
            }

            // The name filter is optional and is bound with % on both sides, so LIKE matches the
            // key anywhere in FieldName.
            if (!string.IsNullOrEmpty(page.Key))
            {
                sqlText += "  and ( (FieldName  like  @Key))";
                fieldList["Key"] = "%" + page.Key + "%";
            }

            // Item is passed to DBUtil.GetsortOrder as the sort-column argument. Paging is left to
            // the page object and DBUtil.GetSelectRs.
            sqlText = DBUtil.GetsortOrder(sqlText, page, "Item");
            ArrayList al = DBSys.Select(sqlText, fieldList);
            Hashtable ht = DBUtil.GetSelectRs(al, page);
            return APExternal.Encode(ht);
        }

        public string SearchTimeStandField(string id)
        {
            string sqlText = @"select TimeFieldID, TimeStandID,Item,FieldName,FrmTime1,
                  ToTime1,FrmTime2,ToTime2,FrmTime3,ToTime3,Enable1,Enable2,
                  Enable3,JB1,JB2,JB3,Ev1,Ev2,Ev3,Only2,before1,before2,before3,
                  After1,After2,After3,IsnotWorkDay,AsField1,ASJBDay, TimeFieldID as id from TKQTimeField";
            Hashtable fieldList = new Hashtable();
            // With an empty id no WHERE clause is added, so the record comes from all rows of
            // TKQTimeField.
            if (!string.IsNullOrEmpty(id))
            {
                sqlText += " where TimeFieldID=@TimeFieldID";
                fieldList["TimeFieldID"] = id;
            }
            ArrayList al = DBSys.Select(sqlText, fieldList);
            Hashtable ht = DBUtil.GetFirstRec(al);
            return APExternal.Encode(ht);
        }

        public void SaveTimeStandField(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            string sqlText;
            Hashtable fieldList = new Hashtable();
            if (!ht["_state"].ToString().Equals("edit"))
            {
                // An INSERT ... SELECT with COUNT(*) and no GROUP BY always yields one row.
                // Exactly one row is inserted, with Item set to the number of rows already under
                // that stand plus one: three existing rows give Item 4, and none gives 1.
                sqlText = @"INSERT INTO TKQTimeField(TimeStandID,Item,FieldName,FrmTime1,ToTime1,"+
                        "FrmTime2,ToTime2,FrmTime3,ToTime3,Enable1,Enable2,Enable3,JB1,JB2,JB3,"+
                        "Ev1,Ev2,Ev3,Only2,before1,before2,before3,After1,After2,After3,IsnotWorkDay,"+
                        "AsField1,ASJBDay) SELECT @TimeStandID,COUNT(*)+1 as Item,@FieldName,@FrmTime1,@ToTime1,"+
                        "@FrmTime2, @ToTime2, @FrmTime3,@ToTime3,@Enable1,@Enable2,@Enable3,@JB1,"+
                        "@JB2,@JB3,@Ev1, @Ev2, @Ev3,@Only2,@before1,@before2,@before3,@After1,"+
                        "@After2,@After3,@IsnotWorkDay,@AsField1,@ASJBDay FROM TKQTimeField tk1 WHERE tk1.TimeStandID=@Item";
            }
            else
            {
                // The update sets every column except Item, so editing keeps the row's position in
                // the order.
                sqlText = @"UPDATE TKQTimeField SET TimeStandID=@TimeStandID,FieldName=@FieldName,
                        FrmTime1=@FrmTime1,ToTime1=@ToTime1,FrmTime2=@FrmTime2,ToTime2=@ToTime2,
                        FrmTime3=@FrmTime3,ToTime3=@ToTime3,Enable1=@Enable1,Enable2=@Enable2,Enable3=@Enable3,
                        JB1=@JB1,JB2=@JB2,JB3=@JB3,Ev1=@Ev1,Ev2=@Ev2,Ev3=@Ev3,Only2=@Only2,before1=@before1,
                        before2=@before2,before3=@before3,After1=@After1,After2=@After2,After3=@After3,
                        IsnotWorkDay=@IsnotWorkDay,AsField1=@AsField1,ASJBDay=@ASJBDay WHERE TimeFieldID=@TimeFieldID";

                // In edit mode the row is chosen by TimeFieldID, and a missing TimeFieldID throws
                // here at ToString.
                fieldList["TimeFieldID"] = ht["TimeFieldID"].ToString();
            }
            fieldList["TimeStandID"] = ht["TimeStandID"];
            // Item carries the TimeStandID because the insert's WHERE compares tk1.TimeStandID
            // with @Item to count the rows of the same stand. The update statement does not
            // reference it.
            fieldList["Item"] = ht["TimeStandID"];
            fieldList["FieldName"] = ht["FieldName"];
            fieldList["FrmTime1"] = ht["FrmTime1"];
            fieldList["ToTime1"] = ht["ToTime1"];
            fieldList["FrmTime2"] = ht["FrmTime2"];
            fieldList["ToTime2"] = ht["ToTime2"];
            fieldList["FrmTime3"] = ht["FrmTime3"];
            fieldList["ToTime3"] = ht["ToTime3"];
            // The Enable, JB, Ev and Only2 flags and the three day flags are stored as 1 or 0. The
            // before and After values are bound as the raw JSON values.
            fieldList["Enable1"] = APExternal.ToBoolean(ht["Enable1"])?1:0;
            fieldList["Enable2"] = APExternal.ToBoolean(ht["Enable2"]) ? 1 : 0;
            fieldList["Enable3"] = APExternal.ToBoolean(ht["Enable3"]) ? 1 : 0;
            fieldList["JB1"] = APExternal.ToBoolean(ht["JB1"]) ? 1 : 0;
            fieldList["JB2"] = APExternal.ToBoolean(ht["JB2"]) ? 1 : 0;
            fieldList["JB3"] = APExternal.ToBoolean(ht["JB3"]) ? 1 : 0;
            fieldList["Ev1"] = APExternal.ToBoolean(ht["Ev1"]) ? 1 : 0;
            fieldList["Ev2"] = APExternal.ToBoolean(ht["Ev2"]) ? 1 : 0;
            fieldList["Ev3"] = APExternal.ToBoolean(ht["Ev3"]) ? 1 : 0;
            fieldList["Only2"] = APExternal.ToBoolean(ht["Only2"]) ? 1 : 0;
            fieldList["before1"] = ht["before1"];
            fieldList["before2"] = ht["before2"];
            fieldList["before3"] = ht["before3"];
            fieldList["After1"] = ht["After1"];
            fieldList["After2"] = ht["After2"];
            fieldList["After3"] = ht["After3"];
            fieldList["IsnotWorkDay"] = APExternal.ToBoolean(ht["IsnotWorkDay"]) ? 1 : 0;
            fieldList["AsField1"] = APExternal.ToBoolean(ht["AsField1"]) ? 1 : 0;
            fieldList["ASJBDay"] = APExternal.ToBoolean(ht["ASJBDay"]) ? 1 : 0;
            DBSys.Execute(sqlText, fieldList);
        }

        public void RemoveTimeStandItem(string id)
        {
            // Only the one row is deleted. The Item numbers of the remaining rows of that stand
            // are not renumbered here.
            string sqlText = @"delete from TKQTimeField where TimeFieldID=@TimeFieldID";
            Hashtable fieldlist = new Hashtable();
            fieldlist["TimeFieldID"] = id;
            DBSys.Execute(sqlText, fieldlist);
        }

        public void TimeFieldNodeMove(string ID, string Type)
        {
            // An empty ID or Type becomes 0 before parsing. A non-numeric one makes Int32.Parse
            // throw a FormatException before the procedure is called.
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("@ID",Int32.Parse(string.IsNullOrEmpty(ID) ? "0" : ID)),
                new SqlParameter("@Type",Int32.Parse(string.IsNullOrEmpty(Type) ? "0" : Type))
            };
            string cmd="TimeFieldNodeMove";
            int rvalue;
            IDataParameter[] parameters = param;
            // The stored procedure does the actual move. The output value captured in rvalue is
            // not returned to the caller.
            DBSys.RunProcedure(cmd, parameters, out rvalue);
        }
    }
}
