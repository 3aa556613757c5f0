/*
 * Handles HTTP calls from access controllers: card lookups that may carry face, photo or vein
 * data, heartbeat status reports and card events, plus the encoding of replies sent back to the
 * controllers. Each entry point gathers input from a raw body, a string, form fields or a
 * Hashtable. When the AES128 setting is 1, it Base64-decodes the DATAS payload, decrypts it
 * through the shared CloudHttpSystem with AESPassword, and decodes the JSON into a Hashtable. The
 * fields are then repackaged and passed on: lookups go as JSON to DaHardware.GetSearchCardAcs,
 * heartbeats go to OnHttpStatusChange, and card events go as a Hashtable to
 * HttpCardHandle.PostCard. Failures are logged through WebSocketLog and turned into 0, an empty
 * string, an empty array or the exception Source.
 */
using AcsSystem;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Collections;
using System.Web;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using AcsBS;
using AcsSystem.APConfigHandle.BaseHandle;
using WebServer;
using System.Web.Configuration;
using System.Configuration;
using WebServer.HttpCard.BaseHandle;

namespace AcsBS
{
    public class ClassHttpAcs
    {

        /// <summary>
        /// Both settings are read once in the static initializer; a missing key makes ToString
        /// throw there, so the first use of the class fails with TypeInitializationException.
        /// </summary>
        private static string AESPassword = ConfigurationManager.AppSettings["AESPassword"].ToString();
        /// <summary>
        /// Only the exact value 1 switches the handlers to the encrypted path, where DATAS is
        /// Base64-decoded and decrypted with AESPassword and replies are encrypted.
        /// </summary>
        private static string AES128 = ConfigurationManager.AppSettings["AES128"].ToString();
        /// <summary>
        /// One instance is shared by all requests for Decrypt, Encrypt, Url2Json and
        /// bytesToHexString.
        /// </summary>
        private static CloudHttpSystem CHS = new CloudHttpSystem();
        /// <summary>
        /// Receives the repackaged JSON from the lookup and heartbeat handlers through
        /// GetSearchCardAcs and OnHttpStatusChange.
        /// </summary>
        private static DaHardware daHardware = new DaHardware();

        /// <summary>
        /// 队列
        /// </summary>
        private static Dictionary<string, string> SerialKeys = new Dictionary<string, string>();
        /// <summary>
        /// Written only by GetStatus(Hashtable), when a controller repeats the Key it sent last
        /// time.
        /// </summary>
        private static NewBaseLog SerialKeysLog = new NewBaseLog("SerialKeysLog", 10);
        /// <summary>
        /// 获取卡信息，二维码，指纹特征值
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string PostSearch(HttpRequest Request)
        {
            // Reads the raw body and cuts any FACE=, PHOTO= or VEIN= binary payload into Data. It
            // decodes the remaining text into a Hashtable, decrypting it first when AES128 is 1,
            // and forwards type, rec and Data to daHardware.GetSearchCardAcs.
            try
            {
                var tmpResult = Request.BinaryRead(Request.TotalBytes);
                // ASCII decoding yields one char per byte, with bytes above 127 becoming '?', so
                // character positions in str equal byte offsets in tmpResult; the Array.Copy calls
                // below rely on this.
                var result = Encoding.ASCII.GetChars(tmpResult);
                string str = new string(result);
                string datas = str;
                //获取照片
                var Data = new byte[0];

                datas = str;
                //获取人脸数据
                string[] strs = str.Split(new string[] { "FACE=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs[1]))
                    {
                        // Payloads of 100 characters or fewer are ignored, leaving Data as it was.
                        if (strs[1].Length > 100)
                        {
                            int length = strs[1].Length;
                            Data = new byte[length];
                            // The offset skips the prefix plus the 5-character marker: with a
                            // 40-character prefix the copy starts at byte 45 and takes
                            // strs[1].Length bytes, which stops at the next FACE= if the marker
                            // text recurs inside the binary data.
                            Array.Copy(tmpResult, strs[0].Length + 5, Data, 0, length);
                        }
                    }
                    datas = strs[0];
                }
                //获取照片
                string[] strs1 = str.Split(new string[] { "PHOTO=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs1.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs1[1]))
                    {
                        if (strs1[1].Length > 100)
                        {
                            int length = strs1[1].Length;
                            Data = new byte[length];
                            // 6 is the length of the PHOTO= marker.
                            Array.Copy(tmpResult, strs1[0].Length + 6, Data, 0, length);
                        }
                    }
                    datas = strs1[0];
                }

                //获取人手指数据
                string[] strs2 = str.Split(new string[] { "VEIN=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs2.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs2[1]))
                    {
                        if (strs2[1].Length > 100)
                        {
                            int length = strs2[1].Length;
                            Data = new byte[length];
                            // 5 is the length of the VEIN= marker.
                            Array.Copy(tmpResult, strs2[0].Length + 5, Data, 0, length);
                        }
                    }
                    datas = strs2[0];
                }
                // Only an empty body reaches this return; a body that begins with a marker keeps
                // its whole text in datas, because RemoveEmptyEntries drops the empty prefix.
                if (string.IsNullOrEmpty(datas)) return "";
                Hashtable _rec;
                if (AES128 == "1")
                {
                    // Encrypted bodies arrive as DATAS= followed by Base64; the prefix is removed
                    // wherever it occurs, the Base64 is decoded leniently and decrypted, and NUL
                    // padding is stripped before JSON decoding.
                    datas = datas.Replace("DATAS=", "");
                    byte[] AESData = DecodeBase64(datas);
                    string tmp1 = CHS.Decrypt(AESData, AESPassword);
                    tmp1 = tmp1.Replace("\0", "");
                    tmp1 = tmp1.Trim('\0');
                    // A result that is not a JSON object throws InvalidCastException here, and a
                    // null result fails at _rec["type"]; both end in the catch with the reply 0.
                    _rec = (Hashtable)APExternal.Decode(tmp1);
                }
                else
                    _rec = (Hashtable)APExternal.Decode(datas);
                string type = APExternal.ToString(_rec["type"]);
                Hashtable _list = new Hashtable();
                _list["type"] = type;
                _list["rec"] = _rec;
                // Data stays a raw byte array here; how it appears in the JSON is up to
                // APExternal.Encode.
                _list["Data"] = Data;
                return daHardware.GetSearchCardAcs(APExternal.Encode(_list));
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.PostSearch:" + ex.Message);
                // 0 signals failure to the caller, distinct from the empty string used for an
                // empty body.
                return "0";
            }
        }

        
        /// <summary>
        /// 获取卡信息
        /// </summary>
        public static string PostSearch(string datas)
        {
            // Same flow as the HttpRequest overload, but for a body already held as a string, so
            // payload bytes come from the text rather than from the raw request.
            try
            {
                string str = datas;
                var Data = new byte[0];

                datas = str;

                //获取人脸数据
                string[] strs = str.Split(new string[] { "FACE=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs[1]))
                    {
                        if (strs[1].Length > 100)
                        {
                            int length = strs[1].Length;
                            Data = new byte[length];
                            // Without the raw bytes, the payload is re-encoded from the split text
                            // with ASCII, so Data has exactly one byte per character and any
                            // non-ASCII character becomes '?'.
                            Encoding.ASCII.GetBytes(strs[1], 0, length, Data, 0);
                        }
                    }
                    datas = strs[0];
                }
                
                //获取照片
                string[] strs1 = str.Split(new string[] { "PHOTO=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs1.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs1[1]))
                    {
                        if (strs1[1].Length > 100)
                        {
                            int length = strs1[1].Length;
                            Data = new byte[length];
                            Encoding.ASCII.GetBytes(strs1[1], 0, length, Data, 0);
                        }
                    }
                    datas = strs1[0];
                }

                //获取人手指数据
                string[] strs2 = str.Split(new string[] { "VEIN=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs2.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs2[1]))
                    {
                        if (strs2[1].Length > 100)
                        {
                            int length = strs2[1].Length;
                            Data = new byte[length];
                            Encoding.ASCII.GetBytes(strs2[1], 0, length, Data, 0);
                        }
                    }
                    datas = strs2[0];
                }
                if (string.IsNullOrEmpty(datas)) return "";
                Hashtable _rec;
                if (AES128 == "1")
                {
                    datas = datas.Replace("DATAS=", "");
                    byte[] AESData = DecodeBase64(datas);
                    string tmp1 = CHS.Decrypt(AESData, AESPassword);
                    tmp1 = tmp1.Replace("\0", "");
                    tmp1 = tmp1.Trim('\0');
                    _rec = (Hashtable)APExternal.Decode(tmp1);
                }
                else
                    _rec = (Hashtable)APExternal.Decode(datas);
                string type = APExternal.ToString(_rec["type"]);
                Hashtable _list = new Hashtable();
                _list["type"] = type;
                _list["rec"] = _rec;
                _list["Data"] = Data;
                return daHardware.GetSearchCardAcs(APExternal.Encode(_list));
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.PostSearch:" + ex.Message);
                return "0";
            }
        }
        /// <summary>
        /// BASE64转BYTE
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static byte[] DecodeBase64(string value)
        {
            // Form decoding turns '+' into a space, so spaces are turned back into '+' first.
            value = value.Replace(' ', '+');
            // URL-safe Base64 characters are mapped back to the standard alphabet.
            value = value.Replace('-', '+').Replace('_', '/');
            try
            {
                // Missing padding is added: a 22-character string gets == and becomes 24
                // characters, and a 23-character one gets a single =; a remainder of 1 is not
                // valid Base64 and ends in the catch.
                switch (value.Length % 4)
                {
                    case 2: value += "=="; break;
                    case 3: value += "="; break;
                }
                var bytes = Convert.FromBase64String(value);
                return bytes;
            }
            catch (Exception)
            {
                // Any decoding failure yields an empty array, so callers see no data instead of an
                // exception.
                return new byte[0];
            }
        }

        /// <summary>
        /// 服务器上传控制器查询的卡信息
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string SearchCardAcs(HttpRequest Request)
        {
            // Builds the card query from request fields or from a decrypted DATAS payload and
            // forwards it to GetSearchCardAcs; unlike PostSearch, Data is sent as Base64 text
            // rather than raw bytes.
            try
            {
                string type = "";
                byte[] Data = new byte[0];
                // The HttpRequest indexer looks a name up across the query string, form, cookies
                // and server variables.
                string DATAS = Request["DATAS"];
                string sPhoto = Request["Photo"];
                if (!string.IsNullOrEmpty(sPhoto))
                {
                    // Photos of 100 characters or fewer are ignored; longer ones go through the
                    // lenient DecodeBase64, which returns an empty array on bad input.
                    if (sPhoto.Length > 100)
                    {
                        Data = DecodeBase64(sPhoto);
                    }
                }
                Hashtable rec;
                // With AES128 set but no DATAS field, the plaintext branch below is used, so a
                // controller can still send its fields unencrypted.
                if (AES128 == "1" && !string.IsNullOrEmpty(DATAS))
                {
                    byte[] AESData = DecodeBase64(DATAS);
                    DATAS = CHS.Decrypt(AESData, AESPassword);
                    DATAS = DATAS.TrimEnd('\0');
                    // The decrypted text goes through CHS.Url2Json before being decoded into rec.
                    DATAS = CHS.Url2Json(DATAS);
                    rec = (Hashtable)AcsSystem.APSystem.Decode(DATAS);
                }
                else
                {
                    // type is assigned only in this branch, so after the encrypted branch it stays
                    // empty and the event fields under the 100/101 check are never added.
                    rec = new Hashtable();
                    rec["Card"] = Request["Card"];
                    rec["Serial"] = Request["Serial"];
                    rec["ID"] = Request["ID"];
                    rec["Reader"] = Request["Reader"];
                    rec["type"] = Request["type"];
                    rec["FaceR"] = APExternal.ToString(Request["FaceR"]);
                    type = APExternal.ToString(rec["type"]);
                    if (type == "6")
                    {
                        rec["Name"] = Request["Name"];
                        rec["Sex"] = Request["Sex"];
                        // The request field BthDay is stored under the key BirthDay.
                        rec["BirthDay"] = Request["BthDay"];
                        rec["Nation"] = Request["Nation"];
                        rec["Addr"] = Request["Addr"];
                        rec["DateFrm"] = Request["DateFrm"];
                        rec["DateTo"] = Request["DateTo"];
                        rec["Dept"] = Request["Dept"];
                    }
                }
                if (type == "100" || type == "101")
                {
                    rec["IndexAlarm"] = APExternal.ToString(Request["IndexAlarm"]);
                    rec["IndexEvent"] = APExternal.ToString(Request["IndexEvent"]);
                    rec["Door"] = APExternal.ToString(Request["Door"]);
                    rec["EventType"] = APExternal.ToString(Request["EventType"]);
                    rec["EventCnt"] = APExternal.ToString(Request["EventCnt"]);
                    rec["EventTime"] = APExternal.ToString(Request["EventTime"]);
                    rec["Card"] = APExternal.ToString(Request["Card"]);
                    rec["Value"] = APExternal.ToString(Request["Value"]);
                    rec["ValueType"] = APExternal.ToString(Request["ValueType"]);
                }
                // type is read again from rec, so an encrypted payload's own type is what reaches
                // daHardware.
                type = APExternal.ToString(rec["type"]);
                Hashtable _list = new Hashtable();
                _list["type"] = type;
                _list["rec"] = rec;
                // An empty Data becomes an empty string here.
                _list["Data"] = System.Convert.ToBase64String(Data);

                var ss = APExternal.Encode(_list);
                return daHardware.GetSearchCardAcs(ss);
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.SearchCardAcs:" + ex.Message);
                return "0";
            }
        }

        /// <summary>
        /// 服务器获取控制器上传的心跳
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string GetStatus(HttpRequest Request)
        {
            // Collects the heartbeat fields from the request and, when AES128 is 1 and DATAS is
            // present, replaces Key, Serial, ID, Now, Status and Input with the decrypted values.
            // T1, H1, T2 and H2 always come from the plain request fields.
            try
            {
                string Data = Request["Data"];
                string DATAS = Request["DATAS"];
                string Serial = Request["Serial"];
                string ID = Request["ID"];
                string Key = Request["Key"];
                string Now = Request["Now"];
                string Status = Request["Status"];
                string Input = Request["Input"];
                string T1 = Request["T1"];
                string H1 = Request["H1"];
                string T2 = Request["T2"];
                string H2 = Request["H2"];
                string Ver = Request["Ver"];
                string NextNum = Request["NextNum"];
                if (AES128 == "1" && !string.IsNullOrEmpty(DATAS))
                {
                    // Unlike DecodeBase64, this path only turns spaces back into '+' and adds no
                    // padding, so unpadded or URL-safe input throws and ends in the catch.
                    DATAS = DATAS.Replace(' ', '+');
                    byte[] AESData = Convert.FromBase64String(DATAS);
                    Data = CHS.Decrypt(AESData, AESPassword);
                    Data = Data.Replace("\0", "");
                    Data = CHS.Url2Json(Data);
                    var rec = (Hashtable)APExternal.Decode(Data);
                    Key = APExternal.ToString(rec["Key"]);
                    Serial = APExternal.ToString(rec["Serial"]);
                    ID = APExternal.ToString(rec["ID"]);
                    Now = APExternal.ToString(rec["Now"]);
                    Status = APExternal.ToString(rec["Status"]);
                    Input = APExternal.ToString(rec["Input"]);
                    ID = APExternal.ToString(rec["ID"]);
                }
                Hashtable _list = new Hashtable();
                _list["Serial"] = Serial;
                _list["ID"] = ID;
                _list["Key"] = Key;
                // The controller's Now value is forwarded under the key SysTime.
                _list["SysTime"] = Now;
                _list["Status"] = Status;
                _list["Input"] = Input;
                _list["T1"] = T1;
                _list["H1"] = H1;
                _list["T2"] = T2;
                _list["H2"] = H2;
                return daHardware.OnHttpStatusChange(APExternal.Encode(_list));
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.GetStatus:" + ex.Message);
                // Failures answer with the exception's Source, by default the name of the assembly
                // that threw, instead of 0.
                return ex.Source;
            }
        }
        public static string GetStatus(Hashtable Request)
        {
            // Same as the HttpRequest overload, but it reads from a Hashtable and first tracks the
            // last Key seen for each Serial.
            try
            {
                string Data = APExternal.ToString(Request["Data"]);
                string DATAS = APExternal.ToString(Request["DATAS"]);
                string Serial = APExternal.ToString(Request["Serial"]);
                string ID = APExternal.ToString(Request["ID"]);
                string Key = APExternal.ToString(Request["Key"]);
                string Now = APExternal.ToString(Request["Now"]);
                string Status = APExternal.ToString(Request["Status"]);
                string Input = APExternal.ToString(Request["Input"]);
                string T1 = APExternal.ToString(Request["T1"]);
                string H1 = APExternal.ToString(Request["H1"]);
                string T2 = APExternal.ToString(Request["T2"]);
                string H2 = APExternal.ToString(Request["H2"]);
                string Ver = APExternal.ToString(Request["Ver"]);
                string NextNum = APExternal.ToString(Request["NextNum"]);
                // The comparison uses the outer Serial and Key, before any decryption; a Key that
                // repeats for the same Serial is only logged, and processing continues.
                if (SerialKeys.ContainsKey(Serial))
                {
                    if (Key == SerialKeys[Serial])
                    {
                        SerialKeysLog.SetLog("Serial:" + Serial + ",key:" + Key + ",Now:" + Now + ",key与上次接收到的相同",false);
                    }
                } 
                // The latest Key always replaces the stored one, so SerialKeys holds one entry per
                // distinct Serial value seen.
                SerialKeys[Serial]=Key;
                if (AES128 == "1" && !string.IsNullOrEmpty(DATAS))
                {
                    DATAS = DATAS.Replace(' ', '+');
                    byte[] AESData = Convert.FromBase64String(DATAS);
                    Data = CHS.Decrypt(AESData, AESPassword);
                    Data = Data.Replace("\0", "");
                    Data = CHS.Url2Json(Data);
                    var rec = (Hashtable)APExternal.Decode(Data);
                    Key = APExternal.ToString(rec["Key"]);
                    Serial = APExternal.ToString(rec["Serial"]);
                    ID = APExternal.ToString(rec["ID"]);
                    Now = APExternal.ToString(rec["Now"]);
                    Status = APExternal.ToString(rec["Status"]);
                    Input = APExternal.ToString(rec["Input"]);
                    ID = APExternal.ToString(rec["ID"]);
                }
                Hashtable _list = new Hashtable();
                _list["Serial"] = Serial;
                _list["ID"] = ID;
                _list["Key"] = Key;
                _list["SysTime"] = Now;
                _list["Status"] = Status;
                _list["Input"] = Input;
                _list["T1"] = T1;
                _list["H1"] = H1;
                _list["T2"] = T2;
                _list["H2"] = H2;
                return daHardware.OnHttpStatusChange(APExternal.Encode(_list));
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.GetStatus:" + ex.Message);
                return ex.Source;
            }
        }

        /// <summary>
        /// 服务器获取控制器上传的心跳
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string PostStatus(HttpRequest Request)
        {
            // Reads the heartbeat as JSON from the raw body, decrypting it first when AES128 is 1,
            // and needs a non-empty Serial before forwarding to OnHttpStatusChange.
            var DATAS = Request["DATAS"];
            try
            {

                var tmpResult = Request.BinaryRead(Request.TotalBytes);
                // Encrypted bodies are Base64 text, which is plain ASCII, so this decoding keeps
                // them intact.
                var result = Encoding.ASCII.GetChars(tmpResult);
                string str = new string(result);
                if (string.IsNullOrEmpty(str)) return "";
                Hashtable _rec;
                if (AES128 == "1")
                {
                    // DATAS= is removed and spaces are turned back into '+'; the Base64 is then
                    // decoded without padding repair and handed to Decrypt as a hex string rather
                    // than as bytes.
                    str = str.Replace("DATAS=", "");
                    str = str.Replace(' ', '+');
                    byte[] AESData = Convert.FromBase64String(str);
                    var HexStr = CHS.bytesToHexString(AESData);
                    str = str.Trim();
                    str = CHS.Decrypt(HexStr, AESPassword);
                    // Only leading and trailing NUL padding is removed here, whereas the other
                    // handlers remove every NUL.
                    str = str.Trim(new char[] { '\0' });
                    _rec = (Hashtable)APExternal.Decode(str);
                }
                else
                {
                    _rec = (Hashtable)APExternal.Decode(str);
                }
                // A null decode result or a missing Serial ends with an empty reply, so no status
                // is forwarded.
                if (_rec == null) return "";
                string Serial = APExternal.ToString(_rec["Serial"]);
                string ID = APExternal.ToString(_rec["ID"]);
                if (string.IsNullOrEmpty(Serial)) return "";
                string Key = APExternal.ToString(_rec["Key"]);
                string Now = APExternal.ToString(_rec["Now"]);
                string Status = APExternal.ToString(_rec["Status"]);
                string T1 = APExternal.ToString(_rec["T1"]);
                string H1 = APExternal.ToString(_rec["H1"]);
                string T2 = APExternal.ToString(_rec["T2"]);
                string H2 = APExternal.ToString(_rec["H2"]);
                string Ver = APExternal.ToString(_rec["Ver"]);
                string NextNum = APExternal.ToString(_rec["NextNum"]);
                string Input=APExternal.ToString(_rec["Input"]);
                Hashtable _list = new Hashtable();
                _list["Serial"] = Serial;
                _list["ID"] = ID;
                _list["Key"] = Key;
                _list["SysTime"] = Now;
                _list["Status"] = Status;
                _list["Input"] = Input;
                _list["T1"] = T1;
                _list["H1"] = H1;
                _list["T2"] = T2;
                _list["H2"] = H2;
                return daHardware.OnHttpStatusChange(APExternal.Encode(_list));
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.PostStatus:" + ex.Message);
                // Errors answer with an empty string, the same reply as an empty body.
                return "";
            }
        }

        /// <summary>
        /// 发送注册成员的数据给控制器
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static byte[] GetHttpResult(string Value)
        {
            try
            {
                // Encrypted replies are framed as DATAS={ciphertext} and plain ones as DATA=value;
                // on .NET Framework, Encoding.Default is the system ANSI code page, so how
                // non-ASCII text is encoded depends on the server's locale.
                if (AES128 == "1")
                {
                    Value = CHS.Encrypt(Value, AESPassword);
                    var tmpByte = Encoding.Default.GetBytes("DATAS={" + Value + "}");
                    return tmpByte;
                }
                else
                {
                    var tmpByte = Encoding.Default.GetBytes("DATA=" + Value);
                    return tmpByte;
                }

            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.GetHttpResult:" + ex.Message);
                // An encryption failure returns an empty array, so the controller receives an
                // empty body.
                return new byte[0];
            }
        }

        /// <summary>
        /// 服务器上传控制器查询的卡信息
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public static string PostCardEvent(string jsonData)
        {
            // Splits payload markers off a string body, decodes the remaining JSON (decrypting it
            // when AES128 is 1), and hands type, baseData and MoreData to HttpCardHandle.PostCard.
            try
            {
                byte[] Data = new byte[0];
                // Unlike PostSearch, each split works on the text left by the previous one, so
                // everything from the earliest marker onward is cut off, and Data holds the
                // payload of the last check that found more than 100 characters.
                string[] strs = jsonData.Split(new string[] { "FACE=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs[1]))
                    {
                        if (strs[1].Length > 100)
                        {
                            int length = strs[1].Length;
                            Data = new byte[length];
                            // Payload bytes are re-encoded from the text with ASCII, one byte per
                            // character, with non-ASCII characters becoming '?'.
                            Encoding.ASCII.GetBytes(strs[1], 0, length, Data, 0);
                        }
                    }
                    jsonData = strs[0];
                }
                string[] strs1 = jsonData.Split(new string[] { "PHOTO=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs1.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs1[1]))
                    {
                        if (strs1[1].Length > 100)
                        {
                            int length = strs1[1].Length;
                            Data = new byte[length];
                            Encoding.ASCII.GetBytes(strs1[1], 0, length, Data, 0);
                        }
                    }
                    jsonData = strs1[0];
                }
                string[] strs2 = jsonData.Split(new string[] { "VEIN=" }, StringSplitOptions.RemoveEmptyEntries);
                if (strs2.Length > 1)
                {
                    if (!string.IsNullOrEmpty(strs2[1]))
                    {
                        if (strs2[1].Length > 100)
                        {
                            int length = strs2[1].Length;
                            Data = new byte[length];
                            Encoding.ASCII.GetBytes(strs2[1], 0, length, Data, 0);
                        }
                    }
                    jsonData = strs2[0];
                }
                if (string.IsNullOrEmpty(jsonData)) return "";
                Hashtable rec;
                if (AES128 == "1")
                {
                    jsonData = jsonData.Replace("DATAS=", "");
                    byte[] AESData = DecodeBase64(jsonData);
                    string tmp1 = CHS.Decrypt(AESData, AESPassword);
                    tmp1 = tmp1.Replace("\0", "");
                    tmp1 = tmp1.Trim('\0');
                    rec = (Hashtable)AcsSystem.APSystem.Decode(tmp1);
                }
                else
                {
                    rec = (Hashtable)AcsSystem.APSystem.Decode(jsonData);
                }
                string type = APExternal.ToString(rec["type"]);
                Hashtable _list = new Hashtable();
                _list["type"] = type;
                _list["baseData"] = rec;
                // MoreData carries raw bytes, whereas SearchCardAcs sends its Data as Base64 text.
                _list["MoreData"] = Data;
                
                return HttpCardHandle.PostCard(_list);
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.PostSearch:" + ex.ToString());
                // The reply is 0, and the log records the full exception, including the stack
                // trace.
                return "0";
            }
        }

        /// <summary>
        /// 服务器上传控制器查询的卡信息
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string GetCardEvent(HttpRequestBase Request)
        {
            // Counterpart of SearchCardAcs for MVC's HttpRequestBase; it forwards to
            // HttpCardHandle.PostCard instead of daHardware and keeps the photo bytes raw in
            // MoreData.
            try
            {
                string type = "";
                byte[] Data = new byte[0];
                string DATAS = Request["DATAS"];
                string sPhoto = Request["Photo"];
                if (!string.IsNullOrEmpty(sPhoto))
                {
                    if (sPhoto.Length > 100)
                    {
                        Data = DecodeBase64(sPhoto);
                    }
                }
                Hashtable rec;
                if (AES128 == "1" && !string.IsNullOrEmpty(DATAS))
                {
                    byte[] AESData = DecodeBase64(DATAS);
                    DATAS = CHS.Decrypt(AESData, AESPassword);
                    DATAS = DATAS.TrimEnd('\0');
                    DATAS = CHS.Url2Json(DATAS);
                    rec = (Hashtable)AcsSystem.APSystem.Decode(DATAS);
                }
                else
                {
                    rec = new Hashtable();
                    rec["Card"] = Request["Card"];
                    rec["Serial"] = Request["Serial"];
                    rec["ID"] = Request["ID"];
                    rec["Reader"] = Request["Reader"];
                    rec["type"] = Request["type"];
                    rec["FaceR"] = APExternal.ToString(Request["FaceR"]);
                    type = APExternal.ToString(rec["type"]);
                    // Types 6 and 26 also carry identity fields, and the original Photo string is
                    // stored alongside the decoded bytes.
                    if (type == "6" || type == "26")
                    {
                        rec["Name"] = Request["Name"];
                        rec["Sex"] = Request["Sex"];
                        rec["BirthDay"] = Request["BthDay"];
                        rec["Nation"] = Request["Nation"];
                        rec["Addr"] = Request["Addr"];
                        rec["DateFrm"] = Request["DateFrm"];
                        rec["DateTo"] = Request["DateTo"];
                        rec["Dept"] = Request["Dept"];
                        rec["Photo"]= APExternal.ToString(sPhoto);
                    }
                }
                // HTMP is added after both the encrypted and the plaintext branch.
                rec["HTMP"] = APExternal.ToString(Request["HTMP"]);
                // As in SearchCardAcs, type is still empty after the encrypted branch, so these
                // event fields are added only for plaintext requests.
                if (type == "100" || type == "101")
                {
                    rec["IndexAlarm"] = APExternal.ToString(Request["IndexAlarm"]);
                    rec["IndexEvent"] = APExternal.ToString(Request["IndexEvent"]);
                    rec["Door"] = APExternal.ToString(Request["Door"]);
                    rec["EventType"] = APExternal.ToString(Request["EventType"]);
                    rec["EventCnt"] = APExternal.ToString(Request["EventCnt"]);
                    rec["EventTime"] = APExternal.ToString(Request["EventTime"]);
                    rec["Card"] = APExternal.ToString(Request["Card"]);
                    rec["Value"] = APExternal.ToString(Request["Value"]);
                    rec["ValueType"] = APExternal.ToString(Request["ValueType"]);
                }
                type = APExternal.ToString(rec["type"]);
                Hashtable _list = new Hashtable();
                _list["type"] = type;
                _list["baseData"] = rec;
                _list["MoreData"] = Data;
                return WebServer.HttpCard.BaseHandle.HttpCardHandle.PostCard(_list);
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("ClassHttpAcs.SearchCardAcs:" + ex.Message);
                return "0";
            }
        }

    }
}
