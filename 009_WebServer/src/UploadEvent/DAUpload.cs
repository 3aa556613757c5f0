/*
 * Static data access for the upload configuration tables. UploadConfig and InterfaceConfig hold
 * named keys, and UploadConfigDetailed holds settings for each config and type: enable flag, batch
 * size, intervals and a model folder name. Edits arrive as JSON text, which is decoded into
 * hashtables whose fields feed parameterised SQL through SQLHelper. Reading detailed settings for
 * an ID and type creates a default row and its folder on first access. Deleting a config first
 * stops the running upload and removes the folder for each of its detailed rows, then deletes the
 * rows.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class DAUpload
    {
        /// <summary>
        /// Returns every UploadConfig row, unfiltered.
        /// </summary>
        public static DataTable QueryUploadConfig()
        {
            string strSQLStatement = @"SELECT * FROM UploadConfig";
            return SQLHelper.QueryDataTable(strSQLStatement);
        }

        public static DataTable QueryUploadConfig(string id)
        {
            Hashtable hash = new Hashtable();
            hash["ID"] = id;
            string strSQLStatement = @"SELECT * FROM UploadConfig where [ID]=@ID";
            return SQLHelper.QueryDataTable(strSQLStatement, hash);
        }

        /// <summary>
        /// actionType "edit" updates the row named by ID; any other value inserts a new row and
        /// ignores any ID sent. If Name or Ikey is missing, ToString throws, and nothing here
        /// catches it.
        /// </summary>
        public static bool AddUploadConfig(string json)
        {
            Hashtable jsonHashtable = JSON.Decode(json) as Hashtable;
            Hashtable paramHashtable = new Hashtable();
            string strDBString = "";
            if (jsonHashtable["actionType"].ToString().Equals("edit"))
            {
                paramHashtable["ID"] = jsonHashtable["ID"].ToString();
                strDBString = "UPDATE UploadConfig SET [Name] = @Name,Ikey = @Ikey WHERE ID=@ID";
            }
            else
            {
                strDBString = "INSERT INTO UploadConfig([Name],Ikey) VALUES(@Name,@Ikey)";
            }
            paramHashtable["Name"] = jsonHashtable["Name"].ToString();
            paramHashtable["Ikey"] = jsonHashtable["Ikey"].ToString();
            return SQLHelper.Execute(strDBString, paramHashtable);
        }

        /// <summary>
        /// Looks up the settings for the JSON's ID and Type. If none exist, it inserts defaults and
        /// queries again, so callers normally get at least one row. Any failure is logged, and an
        /// empty table is returned rather than null.
        /// </summary>
        public static DataTable QueryUploadConfigDetailed(string json)
        {
            try
            {
                Hashtable jsonHashtable = JSON.Decode(json) as Hashtable;
                Hashtable paramHashtable = new Hashtable();
                string strDBString = "SELECT * FROM UploadConfigDetailed WHERE UploadID=@UploadID AND [Type]=@Type";
                paramHashtable["UploadID"] = jsonHashtable["ID"].ToString();
                paramHashtable["Type"] = jsonHashtable["Type"].ToString();
                DataTable dt=SQLHelper.QueryDataTable(strDBString, paramHashtable);
                if (dt.Rows.Count==0)
                {
                    // The second query reuses the same parameters; if the insert failed, the table
                    // is still empty.
                    AddUploadConfigDetailed(jsonHashtable["ID"].ToString(), jsonHashtable["Type"].ToString());
                    dt = SQLHelper.QueryDataTable(strDBString, paramHashtable);
                }
                return dt;
            }
            catch (Exception ex)
            {

                UploadLog.SetLog(ex.Message);
                UploadLog.SetLog("DAUpload QueryUploadConfigDetailed处");
                return new DataTable();
            }

        }

        /// <summary>
        /// Defaults are IsUpload 0, MaxUploadCount 100, PollingInterval 500 and UploadIntervalTime
        /// 5000. ModelName is the creation time as a 14-digit yyyyMMddHHmmss string.
        /// </summary>
        private static bool AddUploadConfigDetailed(string id,string type)
        {
            Hashtable paramHashtable = new Hashtable();
            string strDBString = "INSERT INTO UploadConfigDetailed(UploadID,IsUpload,[Type],MaxUploadCount,PollingInterval,UploadIntervalTime,ModelName) VALUES(@UploadID,@IsUpload,@Type,@MaxUploadCount,@PollingInterval,@UploadIntervalTime,@ModelName)";
            paramHashtable["UploadID"] = id;
            paramHashtable["Type"] = type;
            paramHashtable["IsUpload"] = 0;
            paramHashtable["MaxUploadCount"] = "100";
            paramHashtable["PollingInterval"] = "500";
            paramHashtable["UploadIntervalTime"] = "5000";
            paramHashtable["ModelName"] = DateTime.Now.ToString("yyyyMMddHHmmss");
            // Folder errors are swallowed so that the database row is still inserted. The folder
            // is named after ModelName, the same name DeleteUploadConfigXML later removes.
            try
            {
                string FilePath = AppDomain.CurrentDomain.BaseDirectory + "/UploadModel/" + paramHashtable["ModelName"].ToString();
                if (!System.IO.Directory.Exists(FilePath))
                {
                    System.IO.Directory.CreateDirectory(FilePath);
                }
            }
            catch
            {
            }
            return SQLHelper.Execute(strDBString, paramHashtable);;
        }

        /// <summary>
        /// Changes only the enable flag, batch size and the two intervals of the row with the
        /// JSON's ID; Type, UploadID and ModelName keep their created values. The ID is also parsed
        /// into the ref parameter for the caller, and a non-numeric ID throws before the update
        /// runs.
        /// </summary>
        public static bool UpdateUploadConfigDetailed(string json,ref int id)
        {
            Hashtable jsonHashtable = JSON.Decode(json) as Hashtable;
            Hashtable paramHashtable = new Hashtable();
            string strDBString = "UPDATE UploadConfigDetailed SET IsUpload = @IsUpload,MaxUploadCount = @MaxUploadCount,UploadIntervalTime = @UploadIntervalTime,PollingInterval=@PollingInterval WHERE ID=@ID";
            paramHashtable["IsUpload"] = jsonHashtable["IsUpload"].ToString();
            paramHashtable["MaxUploadCount"] = jsonHashtable["MaxUploadCount"].ToString();
            paramHashtable["PollingInterval"] = jsonHashtable["PollingInterval"].ToString();
            paramHashtable["UploadIntervalTime"] = jsonHashtable["UploadIntervalTime"].ToString();
            paramHashtable["ID"] = jsonHashtable["ID"].ToString();
            id = int.Parse(jsonHashtable["ID"].ToString());
            return SQLHelper.Execute(strDBString, paramHashtable);
        }

        /// <summary>
        /// Order matters: each detailed row's running upload is removed and its folder deleted
        /// while the rows can still be read. The SQL deletes come last.
        /// </summary>
        public static bool DeleteUploadConfig(string id)
        {
            Hashtable hash = new Hashtable();
            string strSQLStatement = @"SELECT ID, ModelName FROM UploadConfigDetailed WHERE UploadID=@UploadID";
            hash["UploadID"] = id;
            DataTable dtDetailed = SQLHelper.QueryDataTable(strSQLStatement, hash);
            if (dtDetailed.Rows.Count > 0)
            {
                foreach (DataRow dr in dtDetailed.Rows)
                {
                    UploadManager.RemoveUpload(int.Parse(dr["ID"].ToString()));
                    DeleteUploadConfigXML(dr["ModelName"].ToString());
                }
            }




            // The hashtable now carries both @UploadID and @ID with the same id, so one batch of
            // two DELETE statements removes the config and all its detailed rows.
            hash["ID"] = id;
            strSQLStatement = @"DELETE FROM UploadConfig WHERE ID=@ID DELETE FROM UploadConfigDetailed WHERE UploadID=@UploadID";
           return SQLHelper.Execute(strSQLStatement, hash);
        }

        /// <summary>
        /// Deletes the folder and everything inside it; a missing folder or any IO error is
        /// ignored.
        /// </summary>
        static void DeleteUploadConfigXML(string FolderName)
        {
            try
            {
                string FilePath = AppDomain.CurrentDomain.BaseDirectory + "UploadModel/" + FolderName;
                if (System.IO.Directory.Exists(FilePath))
                {
                    System.IO.Directory.Delete(FilePath, true);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// A null result from SQLHelper becomes an empty table, so callers can iterate the rows
        /// without a check.
        /// </summary>
        public static DataTable QueryUploadConfigDetailed()
        {
            string strSQLStatement = @"SELECT * FROM UploadConfigDetailed";
            DataTable dt = SQLHelper.QueryDataTable(strSQLStatement);
            if (dt != null)
            {
                return dt;
            }
            return new DataTable();
        }

        /// <summary>
        /// This overload selects one detailed row by its own ID, unlike the JSON overload, which
        /// matches UploadID and Type.
        /// </summary>
        public static DataTable QueryUploadConfigDetailed(int id)
        {
            Hashtable hash = new Hashtable();
            string strSQLStatement = @"SELECT * FROM UploadConfigDetailed WHERE ID=@ID";
            hash["ID"] = id;
            return SQLHelper.QueryDataTable(strSQLStatement, hash);
        }


        public static DataTable QueryInterfaceConfig()
        {
            string strSQLStatement = @"SELECT * FROM InterfaceConfig";
            return SQLHelper.QueryDataTable(strSQLStatement);
        }

        /// <summary>
        /// The same rows as QueryInterfaceConfig, ordered by ascending ID.
        /// </summary>
        public static DataTable QueryInterfaceConfigkey()
        {
            string strSQLStatement = @"SELECT * FROM InterfaceConfig order by ID asc ";  
            return SQLHelper.QueryDataTable(strSQLStatement);
        }
        public static DataTable QueryInterfaceConfig(string id)
        {
            Hashtable hash = new Hashtable();
            hash["ID"] = id;
            string strSQLStatement = @"SELECT * FROM InterfaceConfig where [ID]=@ID";
            return SQLHelper.QueryDataTable(strSQLStatement, hash);
        }

        /// <summary>
        /// Mirrors AddUploadConfig for InterfaceConfig: "edit" updates by ID, and anything else
        /// inserts.
        /// </summary>
        public static bool AddInterfaceConfig(string json)
        {
            Hashtable jsonHashtable = JSON.Decode(json) as Hashtable;
            Hashtable paramHashtable = new Hashtable();
            string strDBString = "";
            if (jsonHashtable["actionType"].ToString().Equals("edit"))
            {
                paramHashtable["ID"] = jsonHashtable["ID"].ToString();
                strDBString = "UPDATE InterfaceConfig SET [Name] = @Name,Ikey = @Ikey WHERE ID=@ID";
            }
            else
            {
                strDBString = "INSERT INTO InterfaceConfig([Name],Ikey) VALUES(@Name,@Ikey)";
            }
            paramHashtable["Name"] = jsonHashtable["Name"].ToString();
            paramHashtable["Ikey"] = jsonHashtable["Ikey"].ToString();
            return SQLHelper.Execute(strDBString, paramHashtable);
        }

        /// <summary>
        /// Deletes a single InterfaceConfig row by ID, with none of the related cleanup that
        /// DeleteUploadConfig does.
        /// </summary>
        public static bool DeleteInterfaceConfig(string id)
        {
            Hashtable hash = new Hashtable();
            hash["ID"] = id;
            string strSQLStatement = @"DELETE FROM InterfaceConfig WHERE ID=@ID";
            return SQLHelper.Execute(strSQLStatement, hash);
        }      
    }
}
