/*
 * Keeps one running Upload per upload-config ID, built from database rows returned by DAUpload.
 * Load fills the registry once. SetConfig reconciles a single ID with its row, adding, updating or
 * removing it. Test runs an upload's test, using a temporary Upload when the ID is not registered.
 * XmlHelper reads and writes each upload's XML model, and the reader relies on the writer's child
 * order because fields are read by position. XmlModel and Parameter are the shapes used for both
 * the XML and the JSON exchange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.WebSockets;
using System.Windows;
using System.Xml;
using WebServer;

namespace UploadEvent
{
    public static class UploadManager
    {

        /// <summary>
        /// Keys are int config IDs and values are started Upload objects; only rows with IsUpload
        /// "1" are added.
        /// </summary>
        private static Hashtable UploadList = new Hashtable();
        static DAUploadBase dAUploadEvent = new DAUploadEvent();
        static DAUploadEmployee dAUploadEmployee = new DAUploadEmployee();

        public static void Load()
        {

            // Runs only while the registry is empty, so repeated calls do not reload; later
            // changes go through SetConfig.
            if (UploadList.Count == 0)
            {
                UpdateUploadList();
            }
        }

        static void UpdateUploadList()
        {
            try
            {
                DataTable dt = DAUpload.QueryUploadConfigDetailed();
                foreach (DataRow dr in dt.Rows)
                {
                    int id = int.Parse(dr["ID"].ToString());
                    // Rows already registered or with IsUpload other than "1" are skipped. A parse
                    // error stops the loop and is logged, so rows after the bad one are not
                    // loaded.
                    if (UploadList[id] == null && dr["IsUpload"].ToString() == "1")
                    {

                        AddUploadList(dr, id);
                    }

                }
            }
            catch (Exception ex)
            {
                UploadLog.SetLog("UpdateUploadList:" + ex.Message + ",Source:" + ex.Source);
            }
        }

        /// <summary>
        /// Settings are passed as strings in a Hashtable. The third Start argument is false here
        /// and true in Test.
        /// </summary>
        static void AddUploadList(DataRow dr, int intID)
        {
            Hashtable ht = new Hashtable();
            ht["IsUpload"] = dr["IsUpload"].ToString();
            ht["MaxUploadCount"] = dr["MaxUploadCount"].ToString();
            ht["UploadIntervalTime"] = dr["UploadIntervalTime"].ToString();
            ht["PollingInterval"] = dr["PollingInterval"].ToString();
            ht["ModelName"] = dr["ModelName"].ToString();
            Upload upload = new Upload();
            upload.Start(ht, GetDAUploadBase(dr["Type"].ToString()), false);
            UploadList[intID] = upload;
        }

        /// <summary>
        /// "Event" and "Employee" map to the shared data-access objects, and any other type falls
        /// back to the event one. All uploads of a type share one instance.
        /// </summary>
        static DAUploadBase GetDAUploadBase(string type)
        {
            if (type == "Event")
            {
                return dAUploadEvent;

            }
            else if (type == "Employee")
            {
                return dAUploadEmployee;
            }
            return dAUploadEvent;
        }



        /// <summary>
        /// Three cases per row: a new ID with IsUpload "1" is started, an existing one with "1" has
        /// its counts and intervals updated in place without a restart, and an existing one with
        /// "0" is stopped and removed. Other combinations are ignored. Parse errors are not caught
        /// here.
        /// </summary>
        public static void SetConfig(int id)
        {
            DataTable dt = DAUpload.QueryUploadConfigDetailed(id);
            foreach (DataRow dr in dt.Rows)
            {
                int sid = int.Parse(dr["ID"].ToString());
                if (UploadList[sid] == null && dr["IsUpload"].ToString() == "1")
                {
                    AddUploadList(dr, sid);
                }
                else if (UploadList[sid] != null && dr["IsUpload"].ToString() == "1")
                {
                    Upload upload = UploadList[sid] as Upload;
                    upload.MaxUploadCount = int.Parse(dr["MaxUploadCount"].ToString());
                    upload.taskInterval = int.Parse(dr["UploadIntervalTime"].ToString());
                    upload.pollingInterval = int.Parse(dr["PollingInterval"].ToString());
                }
                else if (UploadList[sid] != null && dr["IsUpload"].ToString() == "0")
                {
                    RemoveUpload(sid);
                }
            }
        }


        /// <summary>
        /// Stops the upload before removing it; an unknown id does nothing.
        /// </summary>
        public static void RemoveUpload(int id)
        {
            if (UploadList[id] != null)
            {
                Upload upload = UploadList[id] as Upload;
                upload.Stop();
                UploadList.Remove(id);
            }
        }



        public static void SetConfigXmlModel(int id)
        {
            if (UploadList[id] != null)
            {
                Upload upload = UploadList[id] as Upload;
                upload.SetXmlModel();
            }
        }
        /// <summary>
        /// A registered upload runs its own test. Otherwise a temporary Upload is started from the
        /// first matching row with the test flag true, and it is never added to the registry.
        /// </summary>
        public static string Test(int id)
        {
            if (UploadList[id] != null)
            {
                Upload upload = UploadList[id] as Upload;
                return upload.Test();
            }
            else
            {
                DataTable dt = DAUpload.QueryUploadConfigDetailed(id);
                foreach (DataRow dr in dt.Rows)
                {
                    Hashtable ht = new Hashtable();
                    ht["IsUpload"] = dr["IsUpload"].ToString();
                    ht["MaxUploadCount"] = dr["MaxUploadCount"].ToString();
                    ht["UploadIntervalTime"] = dr["UploadIntervalTime"].ToString();
                    ht["PollingInterval"] = dr["PollingInterval"].ToString();
                    ht["ModelName"] = dr["ModelName"].ToString();
                    Upload upload = new Upload();
                    upload.Start(ht, GetDAUploadBase(dr["Type"].ToString()),true);
                    return upload.Test();
                }
                // Reached only when the query returned no rows; the message is returned as the
                // test result.
                return "未找到配置ID";
            }
           
        }


    }

    public class UploadMessage
    {
        public bool IsTest { get; set; }
        public string Message { get; set; }
    }
    
    #region XML操作
    public class XmlHelper
    {
        /// <summary>
        /// XmlPath is a full file path, unlike GetUserName, which takes a folder. Any failure,
        /// including missing nodes, is logged and returns null.
        /// </summary>
        public static XmlModel GetXmlModel(string XmlPath)
        {
            try
            {
                XmlModel model = new XmlModel();
                model.Parameter = new ArrayList();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(XmlPath);

                // The first User node's children are read by position: 0 UserName, 1 Address, 3
                // type, 4 IsBatch, 5 RetSuccess, 6 MainColumn, 7 MainColumnValue and 8 Additional.
                // Position 2 is the Parameter container, read below. An inserted comment or
                // reordered element shifts every field.
                XmlNode u_node = xmlDoc.SelectNodes("UploadModel/User").Item(0);
                model.UserName = u_node.ChildNodes[0].InnerText.ToString();//用户名
                model.Address = u_node.ChildNodes[1].InnerText.ToString();
                model.Type = u_node.ChildNodes[3].InnerText.ToString();
                model.IsBatch = u_node.ChildNodes[4].InnerText.ToString() == "1" ? true : false;
                model.RetSuccess = u_node.ChildNodes[5].InnerText.ToString();
                model.MainColumn = u_node.ChildNodes[6].InnerText.ToString();
                model.MainColumnValue = u_node.ChildNodes[7].InnerText.ToString();
                model.Additional = u_node.ChildNodes[8].InnerText.ToString();
                model.EventType = "";//事件类型

                //查找相应的节点
                XmlNodeList nodeList = xmlDoc.SelectNodes("UploadModel/User/Parameter");
                Parameter p = new Parameter();
                // Each child of the first Parameter node becomes a Parameter, with the element
                // name as Key, its text as Value, and the optional IsBatch and type attributes.
                foreach (XmlNode node in nodeList.Item(0))
                {
                    p = new Parameter();
                    p.Key = node.Name;
                    p.Value = node.InnerText;
                    if (node.Attributes["IsBatch"] != null)
                    {
                        p.IsBatch = node.Attributes["IsBatch"].Value;
                    }
                    if (node.Attributes["type"] != null)
                    {
                        p.Type = node.Attributes["type"].Value;
                    }
                    //事件类型
                    if (p.Value == "EventType")
                    {
                        model.EventType = p.Type == null ? "" : p.Type;
                    }
                    model.Parameter.Add(p);
                }//end foreach(XmlNode node in nodeList)

                return model;
            }
            catch (Exception ex)
            {

                UploadLog.SetLog("Message:" + ex.Message + " Source:" + ex.Source);
                return null;
            }
        }

        public static string GetUserName(string XmlPath)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Appends the file name to a folder path; any failure returns the fallback text
                // instead of throwing.
                xmlDoc.Load(XmlPath + "/UploadModel.xml");
                return xmlDoc.SelectNodes("UploadModel/User").Item(0).ChildNodes[0].InnerText.ToString();

            }
            catch
            {
                return "无";
            }
        }


        public static Hashtable GetUploadConfigModel(string strPath)
        {
            Hashtable ht = new Hashtable();
            try
            {
                XmlModel model = new XmlModel();
                // When GetXmlModel returns null, reading model.Parameter throws and the catch
                // below fills Exception and Source instead of the model fields.
                model = GetXmlModel(strPath) as XmlModel;

                ArrayList List = new ArrayList();
                Hashtable hashtableParameter = new Hashtable();
                foreach (Parameter arr in model.Parameter)
                {
                    hashtableParameter = new Hashtable();
                    hashtableParameter["Key"] = arr.Key;
                    hashtableParameter["Value"] = arr.Value;
                    hashtableParameter["Type"] = arr.Type == null ? "" : arr.Type;
                    hashtableParameter["IsBatch"] = arr.IsBatch;
                    List.Add(hashtableParameter);
                }
                ht["UserName"] = model.UserName;
                ht["Address"] = model.Address;
                ht["Parameter"] = List;
                ht["Type"] = model.Type;
                ht["IsBatch"] = model.IsBatch ? "1" : "0";
                ht["RetSuccess"] = model.RetSuccess;
                ht["MainColumn"] = model.MainColumn;
                ht["MainColumnValue"] = model.MainColumnValue;
                ht["Additional"] = model.Additional;
            }
            catch (Exception ex)
            {
                ht["Exception"] = ex.Message;
                ht["Source"] = ex.Source;
            }

            return ht;

        }

        /// <summary>
        /// Decodes JSON into an XmlModel and writes the elements in the positional order
        /// GetXmlModel reads. It returns true whether or not a file was written.
        /// </summary>
        public static bool SetUploadConfigModel(string strPath,string data)
        {
            XmlModel model = new XmlModel();
            model = JSON.Decode(data, model.GetType()) as XmlModel;
            if (model != null)
            {

                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration xmlDec = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                xmlDoc.AppendChild(xmlDec);
                XmlElement upload = xmlDoc.CreateElement("UploadModel");
                xmlDoc.AppendChild(upload);

                XmlElement user = xmlDoc.CreateElement("User");
                upload.AppendChild(user);

                XmlElement elem = xmlDoc.CreateElement("UserName");
                elem.InnerText = model.UserName;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("Address");
                elem.InnerText = model.Address;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("Parameter");
                foreach (var arr in model.Parameter)
                {
                    Parameter Pam = new Parameter();
                    // Each Parameter entry is turned back into text with ToString and decoded
                    // again as a Parameter.
                    Pam = JSON.Decode(arr.ToString(), Pam.GetType()) as Parameter;
                    // Key becomes the element name, so it must be a valid XML name or
                    // CreateElement throws.
                    XmlElement p = xmlDoc.CreateElement(Pam.Key);
                    p.InnerText = Pam.Value;
                    p.SetAttribute("IsBatch", Pam.IsBatch);
                    // The type attribute is written only when Type is not the empty string;
                    // IsBatch is always written.
                    if (Pam.Type != "")
                    {
                        p.SetAttribute("type", Pam.Type);
                    }
                    elem.AppendChild(p);
                }
                user.AppendChild(elem);

                // Appending a node that already has a parent moves it, so Parameter stays the
                // third child, at position 2, as GetXmlModel expects.
                user.AppendChild(elem);
                elem = xmlDoc.CreateElement("type");
                elem.InnerText = model.Type;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("IsBatch");
                elem.InnerText = model.IsBatch ? "1" : "0";
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("RetSuccess");
                elem.InnerText = model.RetSuccess;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("MainColumn");
                elem.InnerText = model.MainColumn;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("MainColumnValue");
                elem.InnerText = model.MainColumnValue;
                user.AppendChild(elem);

                elem = xmlDoc.CreateElement("Additional");
                elem.InnerText = model.Additional;
                user.AppendChild(elem);

                xmlDoc.Save(strPath);

            }
            return true;
        }

        public static void obj(object o)
        {
            object[] ArrayMsg = (object[])o;
            XmlDocument xmlDoc = ArrayMsg[0] as XmlDocument;
             
        }
    }
    #endregion /*XML操作*/

    #region XmlModel
    /// <summary>
    /// Serves both GetXmlModel and the JSON passed to SetUploadConfigModel; Parameter holds
    /// Parameter objects after XML reading and raw decoded entries after JSON decoding.
    /// </summary>
    public class XmlModel
    {
        public string UserName { get; set; }
        public string Address { get; set; }
        public ArrayList Parameter { get; set; }
        public string EventType { get; set; }
        public string Type { get; set; }
        public bool IsBatch { get; set; }
        public string error { get; set; }
        public string RetSuccess { get; set; }
        public string MainColumn { get; set; }
        public string MainColumnValue { get; set; }
        public string Additional { get; set; }
    }

    /// <summary>
    /// IsBatch and Type hold the raw attribute text; Type comes from the lowercase type attribute.
    /// </summary>
    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public string IsBatch { get; set; }
    }
    #endregion

}
