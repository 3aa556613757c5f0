/*
 * Talks to an HM001 face device by posting form data through HttpHandle to port 8080 of the given
 * IP. GetOnlineState also logs in: with no token it signs in as admin with the device key and
 * stores the returned token. With a token it asks for the device time, and on failure clears the
 * token so the next call logs in again. AddEmp, DeleteEmp and DeleteEmpAll send the stored token,
 * so GetOnlineState must have succeeded before them. After login, each call counts as successful
 * when the reply text contains "success". Failures copy the reply into meg and log it to the
 * device's ACSFaceLog.
 */
using System;
using System.Collections.Generic;
using WebServer.Face.HM001.Modle;

namespace WebServer.HM001
{
    /// <summary>
    /// HM001设备API函数
    /// </summary>
    public class HM001API
    {
        private readonly HttpHandle httpHandle = new HttpHandle(null);

        private readonly string IP = "";
        /// <summary>
        /// Used as the login password when the constructor receives an empty device key.
        /// </summary>
        private readonly string DeviceKey = "123456";
        /// <summary>
        /// An empty token means not logged in; GetOnlineState sets and clears it.
        /// </summary>
        private string Token = "";
        public ACSFaceLog ACSFaceLog = null;

        public HM001API(string serial, string ip, string deviceKey = "")
        {
            this.IP = ip;
            if (deviceKey != "")
            {
                this.DeviceKey = deviceKey;
            }
            ACSFaceLog = new ACSFaceLog(serial);
        }

        private string GetUrl(string Method)
        {
            // The method name is appended as the path after port 8080, e.g. "device/login" ends
            // the URL with ":8080/device/login".
            string url = string.Format("http://{0}:8080/{1}", IP, Method);
            return url;
        }
        /// <summary>
        /// 手动控制设备在线状态使用
        /// </summary>
        /// <returns></returns>
        public bool GetOnlineState()
        {
            if (this.Token == "")
            {
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                     {"username","admin" },
                     { "password",DeviceKey}
                };
                string returnData = httpHandle.PostFormData(GetUrl("device/login"), data);
                // A reply that can't be turned into the model gives null and is logged as raw
                // text. Only code 200 stores the token.
                var returnModle = (MLogin.ApiResponse)APExternal.JsonToModel<MLogin.ApiResponse>(returnData);
                if (returnModle != null)
                {
                    if (returnModle.Code == 200)
                    {
                        this.Token = returnModle.Data.Token;
                        return true;
                    }
                    else
                    {
                        // A rejected login returns false without logging the reply.
                        return false;
                    }
                }
                else
                {
                    ACSFaceLog.SetLog(returnData);
                    return false;
                }
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                     { "token",Token}
                };
                string returnData = httpHandle.PostFormData(GetUrl("device/getDevDateTime"), data);
                // Any reply containing "success" anywhere counts as online.
                if (returnData.Contains("success"))
                {
                    return true;
                }
                else
                {
                    ACSFaceLog.SetLog(returnData);
                    // Clearing the token makes the next call log in again.
                    this.Token = "";
                    return false;
                }
            }
        }

        /// <summary>
        /// id is sent as workId and isAdmin as permission, unchanged, inside userdata encoded by
        /// APExternal.Encode. On an exception the error is logged, meg is left as it was, and false
        /// is returned.
        /// </summary>
        public bool AddEmp(string id, string icCard, string name, string base64, int isAdmin, ref string meg)
        {
            try
            {
                MUserInfo userInfo = new MUserInfo();
                userInfo.workId = id;
                userInfo.name = name;
                userInfo.cardNum = icCard;

                userInfo.faceImg = base64;

                userInfo.permission = isAdmin;
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                     { "token",Token},
                     { "userdata",APExternal.Encode(userInfo)}
                };
                string returnData = httpHandle.PostFormData(GetUrl("user/postUser"), data);
                if (returnData.Contains("success"))
                {
                    return true;
                }
                else
                {
                    meg = returnData;
                    ACSFaceLog.SetLog(returnData);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Private reply shape with message and result fields.
        /// </summary>
        private class MRet
        {
            public string message { get; set; }
            public int result { get; set; }
        }

        /// <summary>
        /// Deletes one user on the device by workId, judged by "success" in the reply like the
        /// other calls.
        /// </summary>
        public bool DeleteEmp(string id, ref string meg)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                     { "token",Token},
                     { "workId",id}
                };
                string returnData = httpHandle.PostFormData(GetUrl("user/deleteUser"), data);
                if (returnData.Contains("success"))
                {
                    return true;
                }
                else
                {
                    meg = returnData;
                    ACSFaceLog.SetLog(returnData);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Asks the device to delete all of its users, sending only the token.
        /// </summary>
        public bool DeleteEmpAll(ref string meg)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                     { "token",Token}
                };
                string returnData = httpHandle.PostFormData(GetUrl("user/deleteAll"), data);
                if (returnData.Contains("success"))
                {
                    return true;
                }
                else
                {
                    meg = returnData;
                    ACSFaceLog.SetLog(returnData);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());
                return false;
            }
        }
    }
}
