/*
 * Talks to one face device over its CGI HTTP interface. SetURLIP chooses the address and password,
 * each method builds a URL under that host and sends it through DHHTTP.PostRequest with Digest
 * credentials, and the raw response text is returned. Parameter values are concatenated into the
 * query string as given, with no encoding. Only AddUserFace sends a JSON body; the others send an
 * empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Collections;

namespace WebServer.Face.DHFace
{
    public class DHFaceApi
    {
        private string _ip = "";
        private string _userName = "admin";
        private string _password = "admin123";
        /// <summary>
        /// GetHost joins this prefix with _ip, so requests use plain http and _ip may include a
        /// port.
        /// </summary>
        private string host = "http://";
        private string URL_GetSerialNo = "/cgi-bin/magicBox.cgi?action=getSerialNo";
        private string URL_GetUser = "/cgi-bin/recordFinder.cgi?action=find";
        private string URL_DeleteUser = "/cgi-bin/recordUpdater.cgi?action=remove";
        private string URL_AddUser = "/cgi-bin/recordUpdater.cgi?action=insert";
        private string URL_AddUserFace = "/cgi-bin/FaceInfoManager.cgi?action=add";
        private string GetHost()
        {
            return host + _ip;
        }
        /// <summary>
        /// Must be called before any request, since until then _ip is empty and URLs have no host;
        /// the user name stays fixed.
        /// </summary>
        public void SetURLIP(string ip,string password)
        {
            _ip = ip;
            _password = password;
        }

        /// <summary>
        /// 获取设备序列号
        /// </summary>
        /// <returns></returns>
        public bool GetSerialNo()
        {
            string url = GetHost() + URL_GetSerialNo;
            string retStr = DHHTTP.PostRequest(url, "", _userName, _password);
            // Success is judged only by the response containing "sn="; the empty string from a
            // failed request gives false.
            return retStr.Contains("sn=");
        }

        /// <summary>
        /// 获取用户
        /// </summary>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public string GetUser(string strUserID)
        {
            // Searches AccessControlCard records with the given UserID, up to 100 results; the
            // response text is returned unparsed.
            string param = "&name=AccessControlCard&condition.UserID=" + strUserID + "&count=100";
            string url = GetHost() + URL_GetUser + param;
            string StrReturn = DHHTTP.PostRequest(url, "", _userName, _password);
            return StrReturn;
        }

        /// <summary>
        /// 清除指定用户卡
        /// </summary>
        /// <param name="strRecno"></param>
        /// <returns></returns>
        public string DeleteUser(string strRecno)
        {
            // Removes one AccessControlCard record by its record number rather than by user ID.
            string param = "&name=AccessControlCard&recno=" + strRecno;
            string url = GetHost() + URL_DeleteUser + param;
            string StrReturn = DHHTTP.PostRequest(url, "", _userName, _password);
            return StrReturn;
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="UserID">卡号</param>
        /// <param name="CardName">名称</param>
        /// <param name="CardNo">卡号</param>
        /// <param name="pin">密码</param>
        /// <returns></returns>
        public string AddUser(string UserID,string CardName,string CardNo,string pin,DateTime TimeValidDateEnd)
        {
            string endtimeDt = TimeValidDateEnd.ToString("yyyyMMdd HHmmss");
            // CardNo must parse as a uint and is sent in hexadecimal: "255" becomes "FF" and
            // "4096" becomes "1000". An empty or non-numeric number throws FormatException, and a
            // value above uint.MaxValue throws OverflowException. The valid-from value is fixed in
            // the string, and the end uses the pattern yyyyMMdd HHmmss.
            string param = "&name=AccessControlCard&CardName="+CardName+"&CardNo="+uint.Parse(CardNo).ToString("X2")+"&UserID="+UserID+"&CardStatus=0&CardType=0&Password="+pin+"&ValidDateStart=20151022 093811&ValidDateEnd="+ endtimeDt;
            string url = GetHost() + URL_AddUser + param;
            string StrReturn = DHHTTP.PostRequest(url, "", _userName, _password);
            return StrReturn;
        }

        /// <summary>
        /// 添加用户人脸
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="faceBase64"></param>
        /// <returns></returns>
        public string AddUserFace(string UserID, string faceBase64)
        {
            // Builds {"UserID":..., "Info":{"PhotoData":[faceBase64]}}, a single photo inside a
            // list.
            Hashtable htUserFace = new Hashtable();
            htUserFace["UserID"] = UserID;

            List<string> photoData = new List<string>();
            photoData.Add(faceBase64);

            Hashtable htInfo = new Hashtable();
            htInfo["PhotoData"] = photoData;

            htUserFace["Info"] = htInfo;

            string param = ModelToJson(htUserFace);
            string url = GetHost() + URL_AddUserFace;
            string StrReturn = DHHTTP.PostRequest(url, param, _userName, _password);
            return StrReturn;
        }

        private string ModelToJson(object o)
        {
            try
            {
                // Serialization errors give an empty string, which is then posted as the body.
                return new JavaScriptSerializer().Serialize(o);
            }
            catch (Exception e)
            {
                return "";
            }
        }
    }
}
