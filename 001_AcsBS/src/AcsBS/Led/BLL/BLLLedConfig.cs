/*
 * Business layer for LED box settings and the labels each box shows, built on DALLedConfig. Each
 * write is followed by a reload of the in-memory LedConfigLabel table and a call to LedSendTask:
 * BindDevice after box changes, ReloadLabel after label changes. QueryLedConfigLabel joins a box's
 * map elements with its saved label settings into the fixed schema from GetLedConfigLabel.
 */
using AcsBS.BLL;
using AcsSystem;
using BLL;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WebServer;
using WebServer.MemoryTable;

namespace AcsBS
{
    /// <summary>
    /// 用于写业务逻辑
    /// </summary>
    public class BLLLedConfig
    {
        private DALLedConfig dal = new DALLedConfig();
        public DataTable QueryAllLedConfig()
        {
            return dal.QueryAllLedConfig();
        }

        public DataTable QueryOneLedConfig(int id)
        {
            return dal.QueryOneLedConfig(id);
        }
        public bool AddLedConfig(string json)
        {
            // Parsed once as a raw hashtable, only to read actionType, before the boolean text is
            // rewritten.
            var js = APJson.JsonToModel<Hashtable>(json);
            // Plain text replacement of every "true" and "false" with 1 and 0, applied before the
            // text is read into MLedConfig.
            json = json.Replace("true", "1").Replace("false", "0");
            MLedConfig mLedConfig = APJson.JsonToModel<MLedConfig>(json);
            // Operation type 2 only sends a test to the box. Nothing is saved, and the memory
            // table and device binding are not refreshed.
            if (mLedConfig.OperationType == 2)
            {
                return LedSendTask.TestSend(mLedConfig);
            }
            else
            {
                bool ok = false;
                if (js != null)
                {
                    string actionType = APExternal.ToString(js["actionType"], "");
                    // Only the exact value "add" inserts. Any other value, including a missing
                    // actionType, updates.
                    if (actionType == "add")//增加
                    {
                        ok = dal.AddLedConfig(mLedConfig);
                    }
                    else//修改
                    {
                        ok = dal.UpdateLedConfig(mLedConfig);
                    }
                }
                ((MemoryTask)MemoryTBHandle.LedConfigLabel).QueryData();
                LedSendTask.BindDevice();
                return ok;
            }        
        }
        public bool DeleteLedConfig(int id)
        {
            // Only ID is filled in on the model. Unlike AddLedConfig, no memory reload or
            // rebinding follows.
            MLedConfig mLedConfig = new MLedConfig();
            mLedConfig.ID = id;
            return dal.DeleteLedConfig(mLedConfig);
        }


        //查询单个ledbox包含标签标签名称
        public DataTable QueryLedConfigLabel(int id)
        {
            var data = dal.QueryLedConfigLabel(id);
            // Expects exactly two tables: map elements with id, Name and MapType first, and saved
            // label settings keyed by MapOID second. Any other shape returns a table with no
            // columns.
            if (data != null && data.Tables.Count == 2)
            {
                DataTable dt = data.Tables[0];
                DataTable temp = data.Tables[1];
                DataTable result = GetLedConfigLabel();
                foreach(DataRow dr in dt.Rows)
                {
                    // Elements whose type is not in the label list are left out of the result.
                    if (IsLabel(dr["MapType"].ToString()))
                    {
                        // Saved settings are matched where MapOID equals the element id as text.
                        // When several rows match, the first is used.
                        var find = from t in temp.AsEnumerable()
                                   where t["MapOID"].ToString() == dr["id"].ToString()
                                   select t;
                        DataRow item = null;
                        if(find.Count()>0)
                        {
                            item = find.First();
                        }
                        var rrow = result.NewRow();
                        rrow["LedID"] = id;
                        rrow["MapOID"] = dr["id"].ToString();
                        rrow["MapName"] = dr["Name"].ToString();
                        rrow["MapType"] = dr["MapType"].ToString(); 
                        if (item != null)
                        {
                            // A saved row marks the label enabled, and its numbers go through
                            // int.Parse, which throws on empty or non-numeric values. Example:
                            // element id 7 of type label with a saved row MapOID 7, Top 10, Left 5
                            // yields IsEnable 1, Top 10, Left 5. An element with no saved row gets
                            // MoveType 1, Top 0, Left 0, an empty Key and IsEnable 0.
                            rrow["MoveType"] = int.Parse(item["MoveType"].ToString());
                            rrow["Top"] = int.Parse(item["Top"].ToString());
                            rrow["Left"] = int.Parse(item["Left"].ToString());
                            rrow["Key"] = item["Key"].ToString();
                            rrow["IsEnable"] = 1;
                        }
                        else
                        {
                            rrow["MoveType"] = 1;
                            rrow["Top"] = 0;
                            rrow["Left"] = 0;
                            rrow["IsEnable"] = 0;
                            rrow["Key"] = "";   
                        }
                        result.Rows.Add(rrow);
                    }
                }
                return result;
            }
            return new DataTable(); 
        }
        /// <summary>
        /// 是否是标签
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private bool IsLabel(string type)
        {
            switch (type)
            {
                case "label":
                case "labelCount":
                case "NewCountLabel":
                case "NewCountLabelArea":
                case "NewCountLabelCard":
                case "NewCountLabelInControl":
                case "NewCountLabelOut":
                case "labelmove":
                case "SysTime":
                case "Groupmove":
                case "EventList":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// These column names must match the ones QueryLedConfigLabel fills in.
        /// </summary>
        private DataTable GetLedConfigLabel()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("LedID", typeof(int));
            dataTable.Columns.Add("MapOID", typeof(string));
            dataTable.Columns.Add("MoveType", typeof(int));
            dataTable.Columns.Add("Top", typeof(int));
            dataTable.Columns.Add("Left", typeof(int));
            dataTable.Columns.Add("MapName", typeof(string));
            dataTable.Columns.Add("MapType", typeof(string));
            dataTable.Columns.Add("IsEnable", typeof(int));
            dataTable.Columns.Add("Key", typeof(string));
            return dataTable;
        }
        public bool AddLedConfigLabel(string json)
        {
            var js = APJson.JsonToModel<Hashtable>(json);
            if (js != null)
            {
                //删除原有关联的标签
                int id = APExternal.ToInt(js["id"], 0);
                int type = APExternal.ToInt(js["Type"], 0);
                // Parameter holds the label rows as a JSON array of MLedConfigLabel.
                var list = APJson.JsonToModel<List<MLedConfigLabel>>(APExternal.ToString(js["Parameter"], ""));
                // A single row replaces only that label's settings for this box. Any other count,
                // including an empty list, first removes every label of the box.
                if (list.Count == 1)
                {
                    dal.DeleteLedConfig(id, list[0].MapOID);
                }
                else
                {
                    dal.DeleteLedConfig(id);
                }
                foreach(MLedConfigLabel item in list)
                {
                    // Rows with IsEnable other than 1 are not inserted, so after the delete above
                    // they end up removed.
                    if (item.IsEnable == 1)
                    {
                        //添加配置信息
                        dal.AddLedConfigLabel(item);
                    }
                }
                // The memory table is flagged and reloaded, then LedSendTask reloads its labels.
                MemoryTBHandle.LedConfigLabel.SetIsTaskQueryDataTrue();
                ((MemoryTask)MemoryTBHandle.LedConfigLabel).QueryData();
                LedSendTask.ReloadLabel();
                return true;
            }
            return false;
        }
        public DataTable QueryLedConfigLabel(int id,string MapOID)
        {
            // A zero id or an empty MapOID returns an empty table without a database call.
            if( id==0 || string.IsNullOrEmpty(MapOID))
            {
                return new DataTable();
            }
            return dal.QueryLedConfigLabel(id,MapOID);
        }
    }
}
