/*
 * Sends person-management and status requests as JSON POSTs to a device's HTTP service on port
 * 9000 and reduces each reply to a bool. Every call builds its URL with GetUrl, posts through
 * HttpToolCy and parses the reply into MCyReturn, where resultCode 0 means success. On failure,
 * AddEmp and DeleteEmp copy resultMsg into the ref message.
 */
using System;
using System.Collections;
using WebServer.Face.CyFace;
using WebServer.ControllerDistribute;
using WebServer.ControllerDistribute.Model;

namespace WebServer.CyFace
{
    public class CyAPI
    {
        private string GetUrl(string IP, string Method)
        {
            string sRet = string.Format("http://{0}:9000/{1}", IP, Method);
            return sRet;
        }

        public bool GetOnlineState(string IP)
        {
            string sJosn = HttpToolCy.HttpJsonQuest(GetUrl(IP, "queryDeviceState"), "{\"deviceCode\": \"acs123\"}", "POST");
            MCyReturn mRet = APExternal.JsonToModel<MCyReturn>(sJosn);
            // A reply that cannot be parsed counts as offline; exceptions from the request itself
            // are not caught here and reach the caller.
            if (mRet == null) return false;
            if (mRet.resultCode == 0)
                return true;
            else
                return false;
        }
        public bool AddEmp(string IP, int id, string idCardNum, string name, string imgBase64, ref string meg)
        {
            try
            {
                Hashtable htt = new Hashtable();
                htt["personId"] = id.ToString();
                htt["name"] = name;
                // The start date is whole seconds since the Unix epoch in UTC; the "0" format
                // rounds, so a moment 1.6 s past the epoch becomes "2".
                htt["sDate"] = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString("0");
                // The end date is the same count taken 99 years ahead of now.
                htt["eDate"] = (DateTime.UtcNow.AddYears(99) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds.ToString("0");
                htt["timeFlag"] = "16777215";
                htt["idcardNum"] = idCardNum;
                htt["imgbase64"] = imgBase64;
                Hashtable httpp = new Hashtable();
                httpp["deviceCode"] = "acs123";
                httpp["person"] = htt;
                string sJosn = HttpToolCy.HttpJsonQuest(GetUrl(IP, "person/create"), APExternal.Encode(httpp), "POST");
                MCyReturn mRet = APExternal.JsonToModel<MCyReturn>(sJosn);
                // A null parse result throws here and lands in the catch, returning false with meg
                // unchanged.
                if (mRet.resultCode == 0)
                {
                    return true;
                }
                else
                {
                    meg = mRet.resultMsg;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
                Hashtable httpp = new Hashtable();
                httpp["deviceCode"] = "acs123";
                // The id string is sent as given, without splitting or checking.
                httpp["personIds"] = id;
                string sJosn = HttpToolCy.HttpJsonQuest(GetUrl(IP, "person/delete"), APExternal.Encode(httpp), "POST");
                MCyReturn mRet = APExternal.JsonToModel<MCyReturn>(sJosn);
                if (mRet.resultCode == 0)
                {
                    return true;
                }
                else
                {

                    meg = mRet.resultMsg;
                    return false;
                }
            }
            catch
            {
                return false;
            }

        }

        private static string Encode(string text)
        {
            string sRet = System.Web.HttpUtility.UrlEncode(text);
            return sRet;
        }
    }


    public class MCyReturn
    {
        public int resultCode { get; set; }

        public string deviceCode { get; set; }
        public string resultMsg { get; set; }
    }
    
}
