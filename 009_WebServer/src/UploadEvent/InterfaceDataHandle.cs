/*
 * Entry point for the external JSON interface. GetData can decrypt the request with AES and checks
 * that its Key is in KeyList. Route then sends the request to a handler based on its Type. GetData
 * wraps the result in an InterfaceMessageModel, encodes it as JSON and, when AES is on, encrypts
 * the reply. KeyList is filled from the interface configuration table by LoadSetKeyList.
 * SetKeyList starts a background loop that reloads it every minute, so keys added or removed in
 * the table take effect within about a minute. The handler objects are static, so all requests
 * share them.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;
using AcsSystem;
using System.Threading;
using WebServer;

namespace UploadEvent
{
    public class InterfaceDataHandle
    {
        private static InterfaceEvent interfaceEvent = new InterfaceEvent();
        private static InterfaceAlarmEvent interfaceAlarmEvent = new InterfaceAlarmEvent();
        private static InterfaceEmployee interfaceEmployee = new InterfaceEmployee();
        private static InterfaceDeptJob interfaceDeptJob = new InterfaceDeptJob();
        private static InterfaceController interfaceController = new InterfaceController();

        /// <summary>
        /// Maps each valid key to 1, and only its presence is checked. The whole table is replaced,
        /// never edited in place, so a reader sees either the old set of keys or the new one.
        /// </summary>
        private static Hashtable KeyList = new Hashtable();
        /// <summary>
        /// Used only to run EditEmployee calls one at a time. The other routes do not take this
        /// lock.
        /// </summary>
        private static object InterfaceLock = new object();

        /// <summary>
        /// 接收外部请求
        /// </summary>
        public static string GetData(string json)
        {
            // The defaults of code 0, an empty message and an empty table are what the caller gets
            // when Type is empty or the key lookup fails.
            var Info = new InterfaceMessageModel();
            Info.Code = 0;
            Info.Message = "";
            Info.Data = new DataTable();
            string ret;
            try
            {
                // Encryption is on only when the flag is 1 and a key is set. The request is then
                // Base64 text that decodes to ciphertext. Decrypt receives the length by ref.
                // TrimEnd removes trailing NUL characters left in the decrypted buffer.
                if (AcsSystem.GlobalAPConfig.BaseInterface.DataModel.IsOpenAES==1 && AcsSystem.GlobalAPConfig.BaseInterface.DataModel.AESKey!="")
                {
                    var getBytes = Convert.FromBase64String(json);
                    var len = getBytes.Length;
                    getBytes = WebServer.GlobalData.dataEncryption.Decrypt(getBytes, AcsSystem.GlobalAPConfig.BaseInterface.DataModel.AESKey,ref len);
                    json = Encoding.UTF8.GetString(getBytes).TrimEnd((char)(0));
                }
                
                UploadLog.SetLog(json);
                var outHash = JSON.Decode(json) as Hashtable;
                if (outHash != null && outHash.Count>0)
                {
                    // A missing Key or Type makes ToString throw on null. The catch below reports
                    // that as a malformed request.
                    string key = outHash["Key"].ToString();
                    string type = outHash["Type"].ToString();
                    if (KeyList[key]!=null)
                    {
                        if (!string.IsNullOrEmpty(type))
                        {
                            String mess = "";
                            var dat = Route(type, json, ref mess);
                            Info.Message = mess;
                            // A non-empty message from a handler means failure, so Code stays 0
                            // and Data stays the empty table. Otherwise an int result becomes the
                            // code, a bool becomes 1 or 0, and anything else is returned as Data
                            // with code 1. A null result throws at GetType and ends in the catch.
                            if (Info.Message == "")
                            {
                                if (dat.GetType() == typeof(int))
                                {
                                    Info.Code = (int)dat;
                                    Info.Data = "";
                                }
                                else if (dat.GetType() == typeof(bool))
                                {
                                    Info.Code = (bool)dat ? 1 : 0;
                                    Info.Data = "";
                                }
                                else
                                {
                                    Info.Code = 1;
                                    Info.Data = dat;
                                }
                            }
                        }
                    }
                    else
                    {
                        Info.Message = "秘钥无效";
                    }
                }
            }
            catch(Exception ex)
            {
                TestLog.SetLog(ex.ToString());
                Info.Message = "提供的参数不符合规范";
            }
            ret = JSON.Encode(Info);
            // The reply uses the same condition as the request, so an encrypted request gets a
            // reply that is AES-encrypted and then Base64-encoded.
            if (AcsSystem.GlobalAPConfig.BaseInterface.DataModel.IsOpenAES == 1 && AcsSystem.GlobalAPConfig.BaseInterface.DataModel.AESKey != "")
            {
                var getBytes = Encoding.UTF8.GetBytes(ret);
                getBytes = WebServer.GlobalData.dataEncryption.Encrypt(getBytes, AcsSystem.GlobalAPConfig.BaseInterface.DataModel.AESKey, getBytes.Length);
                ret = Convert.ToBase64String(getBytes);
            }
            return ret;
        }
        /// <summary>
        /// Each Type string selects one handler. An unknown Type returns an empty table, which
        /// GetData reports with code 1 and no rows. Only some handlers take mess by ref. The others
        /// cannot set the error message.
        /// </summary>
        private static object Route(string type, string json, ref string mess)
        {
            mess = "";
            switch (type)
            {
                case "Event":
                    return interfaceEvent.QueryEvent(json, ref mess);
                case "QueryDoorEventLast":
                    return interfaceEvent.QueryDoorEventLast(json, ref mess);
                case "GetSnapImgBase64":
                    return interfaceEvent.GetSnapBase64(json, ref mess);
                case "Employee":
                    return interfaceEmployee.QueryEmployee(json, ref mess);
                case "EditEmployee":
                    lock (InterfaceLock)
                    {
                        return interfaceEmployee.EditEmployee(json, ref mess);
                    }
                case "Dept":
                    return interfaceDeptJob.QueryDept(json);
                case "Job":
                    return interfaceDeptJob.QueryJob();
                case "EditDept":
                    return interfaceDeptJob.EditDept(json, ref mess);
                case "EditJob":
                    return interfaceDeptJob.EditJob(json, ref mess);
                case "Controller":
                    return interfaceController.QueryController();
                case "OperationController":
                    return interfaceController.OperationController(json, mess);

                case "GetMapData":
                    var hashData = WebServer.APExternal.Decode(json) as Hashtable;
                    return WebServer.ExternalData.MapDataHandle.GetMapData(hashData);
                case "GetDoorStateData":
                    return WebServer.ExternalData.DoorDataHandle.GetDoorData(json);
                case "GetDoorNameList":
                    return MemoryTBHandle.VDoor.GetDoorNameList();
                case "GetAccess":
                    return WebServer.ExternalData.UpdateEmpAcs.QueryTACCESS();
                case "SetEmpAcs":
                    return WebServer.ExternalData.UpdateEmpAcs.SetEmpAcs(json);
                case "SetEmpAcsDownload":
                    return WebServer.ExternalData.UpdateEmpAcs.SetEmpAcsDownload(json);
                case "SetVisitor":
                    return WebServer.ExternalData.VisitorDataHandle.SetVisitorData(json, false);
                case "SetVisitorExpire":
                    return WebServer.ExternalData.VisitorDataHandle.SetVisitorExpire(json, ref mess);
                case "SetVisitor2":
                    return WebServer.ExternalData.VisitorDataHandle.SetVisitorData2(json, ref mess);
                case "VisitorVerificationPhone":
                    return WebServer.ExternalData.VisitorDataHandle.VisitorVerificationPhone(json);
                case "VisitorLogin":
                    return WebServer.ExternalData.VisitorDataHandle.VisitorLogin(json);
                case "SetBatchEmpAcs":
                    return WebServer.ExternalData.SetBatchEmpAcs.SetBatchAcs(json);
                case "DownloadEmpExpires":
                    return WebServer.ExternalData.DownloadEmpExpires.SetDownload(json);
                case "GetAlarmEvent":
                    return interfaceAlarmEvent.QueryAlarmEvent(json, ref mess);
                case "CalculateKQ":
                    return InterfaceBulkCopyKQInfo.BulkCopyKQInfo(json, ref mess);
                default:
                    return new DataTable();
            }
        }
        public static void SetKeyList()
        {
            // Starts the reload loop on a background task and returns at once. Calling it more
            // than once starts more than one loop.
            System.Threading.Tasks.Task.Factory.StartNew(TaskSetKeyList);
        }
        private static void TaskSetKeyList()
        {
            // Runs for the life of the process. A failed load is logged and the old key set stays
            // until the next try, 60 seconds later.
            while (true)
            {                
                try
                {
                    LoadSetKeyList();
                }
                catch (Exception ex)
                {
                    InterfaceLog.SetLog(("TaskSetKeyList:" + ex.ToString()));
                }
                Thread.Sleep(1000 * 60);
            }
        }
        /// <summary>
        /// Builds a new table before assigning it, so requests never see a half-filled key list. A
        /// null result from the query clears every key.
        /// </summary>
        public static void LoadSetKeyList()
        {
            var newList = new Hashtable();
            var dt = DAUpload.QueryInterfaceConfig();
            if (dt != null)
            {
                foreach (DataRow item in dt.Rows)
                {
                    newList[item["Ikey"].ToString()] = (int)(1);
                }
            }
            KeyList = newList;
        }
        /// <summary>
        /// Returns the Ikey of the first row, or "" when the query gives null or no rows.
        /// </summary>
        public static string CheckDog()
        {
            var dt = DAUpload.QueryInterfaceConfigkey();
            string key = "";
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    key=dt.Rows[0]["Ikey"].ToString();
                }
            }
            return key;
        }
        
    }
}
