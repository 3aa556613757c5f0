/*
 * Turns a card read arriving as text into an access decision for the requesting reader.
 * DZQRCodeAnalysisDataUnpack.BASE64 decodes a QR payload, sends it with signed headers to a remote
 * identification service and takes the card number and name from the reply.
 * DXSocialSecurityCardDataUnpack.TransparentTransmission instead parses the number and name
 * directly from the raw card bytes. Both then follow the same path: look the number up as a
 * PersonCode, register the person through Mediator.AddChinaCard when none is found, store the
 * employee on mHttpControl, set the event type and run acs_ChinaCard.HttpAcsVerification.
 */
using System;
using System.Collections.Generic;
using WebServer.HttpCard.Model;
using AcsSystem;
using System.Net.Security;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using static WebServer.HttpCard.BaseHandle.CardDataUnpack.DZQRCodeHandle;
using Logger;
using System.Collections;
using System.Web;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class DZQRCodeAnalysisDataUnpack : BaseDataUnpack
    {
        /// <summary>
        /// The Base64 text is decoded and read as UTF-8, and an empty result is treated as a failed
        /// decode. The QR text is never interpreted locally; only the remote reply decides who the
        /// holder is.
        /// </summary>
        public override MHttpCardReturn BASE64(MHttpControl mHttpControl, string card)
        {
            var byteData = HttpCardDataUnpack.Base64ToBytes(card);
            card = Encoding.UTF8.GetString(byteData);
            if (string.IsNullOrEmpty(card)) //解码出错
            {
                mHttpControl.EventType = (byte)EventType.非法卡;
                return new MHttpCardReturn(mHttpControl, "0", "", mHttpControl.Reader.ToString(),
                    mHttpControl.OpenTime, "", mHttpControl.EventType);
            }
            // The signed string is appid, a 14-digit local timestamp and a 10-character random
            // nonce joined by '&'. The same three values are also sent as headers, so they must
            // match the string that was signed. Sign is the Base64 of an HMAC-SM3 over that
            // string.
            var nonceStr = DZQRCodeHandle.GeteRandomStrings(10);
            var time = DateTime.Now.ToString("yyyyMMddHHmmss");
            var appid = "YOUR_APP_ID";
            var str = appid + "&" + time + "&" + nonceStr;
            var Sign = DZQRCodeHandle.SM3SignatureToSM3byte("YOUR_SM3_HEX_KEY", str);
            //请求登录
            Dictionary<string, string> headers = new Dictionary<string, string>
                {   { "appid", appid },
                   { "nonceStr", nonceStr },
                   { "time", time },
                   { "Sign", Sign },
                    { "isSecret", "0" },
                    { "isWhole", "0" }
                   };
            MQrCode RequestInfo = new MQrCode()
            {
                QrCode = card,
                useCityCode = "371400",
                institutionCode = "YOUR_INSTITUTION_CODE",
                businessStepCode = "502",
                channelCode = "1",
                useTime = DateTime.Now.ToString(AcsTime.TimeLongFormat),
            };
            // The using static import resolves this call to DZQRCodeHandle's four-argument
            // HttpsJsonQuest. That method returns an empty string on any failure, which leaves
            // cardNo empty, so the read is rejected below.
            var result = HttpsJsonQuest("https://dsjj.dezhou.gov.cn/dzjmm/mutual/mutualDiscern", headers, APExternal.Encode(RequestInfo), "POST");
            string cardNo = "";
            string name = "";
            // The reply is parsed in two layers: MRet.data is itself a JSON string, decoded into
            // MRetData only when code is 200. Any other code, or a null data object, leaves cardNo
            // empty.
            var ret = APExternal.JsonToModel<MRet>(result);
            if (ret != null && ret.code == 200)
            {
                var data = APExternal.JsonToModel<MRetData>(ret.data);
                if (data != null)
                {
                    cardNo = data.cardNo;
                    name = data.name;
                }
            }
            if (!string.IsNullOrEmpty(cardNo))
            {
                card = cardNo;
                var lEmployee = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", cardNo);
                if (lEmployee == null || lEmployee.Count == 0)  //数据库没有找到
                {
                    // An unknown holder is registered on the fly with the name from the reply,
                    // valid from now until twenty years ahead. If registration returns null, a
                    // message result is returned and no verification runs.
                    lEmployee = Mediator.GetMediator().AddChinaCard(DateTime.Now, Convert.ToByte(mHttpControl.Reader), name, "false", "", DateTime.Now, ""
              , card, "", DateTime.Now, DateTime.Now.AddYears(20), new byte[0], false, false);
                    if (lEmployee == null)
                    {return new MHttpCardReturn(mHttpControl, "身份数据添加失败", 0);}
                }
                var Employee = HttpCardDataLoad.GetMHttpEmployee(lEmployee);
                //一代认为 卡号等于工号
                if (string.IsNullOrEmpty(Employee.CardNo) || Employee.CardNo == "0")
                { Employee.CardNo = Employee.PersonCode; }
                //员工数据
                mHttpControl.HttpEmployee = Employee;
                mHttpControl.EmpData = lEmployee;
                //获取刷卡事件
                mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);

                // A null verification result counts as a pass, so a '1' result is built with the
                // person's code and name. Whichever result is used is also stored on
                // mHttpControl.HttpCardReturn.
                var throughInfo = acs_ChinaCard.HttpAcsVerification(mHttpControl, Employee);
                if (throughInfo == null)
                { throughInfo = new MHttpCardReturn(mHttpControl, "1", Employee.PersonCode, mHttpControl.Reader.ToString(), mHttpControl.OpenTime, Employee.EmployeeName, mHttpControl.EventType); }
                mHttpControl.HttpCardReturn = throughInfo;
                return throughInfo;
            }
            else
            {
                mHttpControl.EventType = (byte)EventType.非法卡;
                return new MHttpCardReturn(mHttpControl, "0", "", mHttpControl.Reader.ToString(),
                    mHttpControl.OpenTime, "", mHttpControl.EventType);
            }
        }
    }
    public class DXSocialSecurityCardDataUnpack : BaseDataUnpack
    {
        BaseHandleLog baseHandleLog = new BaseHandleLog("TransparentTransmission", EventTypeLog.EL_DEBUG);
        public override MHttpCardReturn TransparentTransmission(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            baseHandleLog.SetLog(card, true);
            // This check runs before any lookup. If auto-adding is off, or this controller is not
            // a collect control, even a person already on file is refused.
            if (!GlobalAPConfig.ChinaCard.DataModel.AutoAddChinaCard || !MemoryTBHandle.CollectControl.IsCollectControl(mHttpControl.ControlID.ToString()))
            {
                mHttpControl.EventType = (byte)EventType.非法卡;
                mHttpControl.HttpEmployee.CardNo = card;
                return new MHttpCardReturn(mHttpControl, "此设备禁止添加身份证信息", (byte)EventType.非法卡);
            }
            // Expected layout after decoding: a six-byte format tag, one byte that is skipped,
            // then the name, a '|' separator and an 18-byte ASCII ID number. Fewer than seven
            // bytes cannot hold the tag and the skipped byte.
            var byteData = HttpCardDataUnpack.Base64ToBytes(card);
            if (byteData == null || byteData.Length < 7) //数据长度不足
            {
                mHttpControl.EventType = (byte)EventType.非法卡;
                return new MHttpCardReturn(mHttpControl, "0", "", mHttpControl.Reader.ToString(),
                    mHttpControl.OpenTime, "", mHttpControl.EventType);
            }
            var b0 = new byte[6];
            var b1 = new byte[byteData.Length - 7];
            Array.Copy(byteData, 0, b0, 0, 6);
            Array.Copy(byteData, 7, b1, 0, b1.Length);
            var str0 = Encoding.GetEncoding("GBK").GetString(b0);
            // When the loop breaks, num is one more than the index of the first '|' that is
            // immediately followed by an ASCII digit. A '|' followed by anything else stays part
            // of the name. Example: if b1 is 'AB|' plus 18 digits, its length is 21, the separator
            // is at index 2, and num is 3.
            var num = 1;
            foreach (var item in b1)
            {
                if (item == 0x7C)//分隔符 |
                {
                    if (num < b1.Length && b1[num] >= 0x30 && b1[num] <= 0x39)
                    {break;}
                }
                num++;
            }
            // At least 18 bytes must follow the separator; in the example, 3 + 18 = 21 is not
            // above 21, so it passes. With no qualifying separator the loop ends with num at
            // b1.Length + 1, which always fails this test.
            if (num + 18 > b1.Length) //数据格式错误
            {
                mHttpControl.EventType = (byte)EventType.非法卡;
                return new MHttpCardReturn(mHttpControl, "0", "", mHttpControl.Reader.ToString(),
                    mHttpControl.OpenTime, "", mHttpControl.EventType);
            }
            // The name length is the separator index, num - 1, and the ID number starts right
            // after the separator. Any bytes after those 18 are ignored.
            var b2 = new byte[num - 1];//姓名
            var b3 = new byte[18];    //身份证号
            Array.Copy(b1, 0, b2, 0, b2.Length);
            Array.Copy(b1, b2.Length + 1, b3, 0, b3.Length);
            string name;
            //判断社会卡数据格式 UNICODE 和 GBK
            if (str0 == "IDCARD") { name = Encoding.Unicode.GetString(b2); }
            else { name = Encoding.GetEncoding("GBK").GetString(b2); }
            card = Encoding.ASCII.GetString(b3);
            //查询员工信息
            var lEmployee = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", card);
            if (lEmployee == null || lEmployee.Count == 0)  //数据库没有找到
            {
                lEmployee = Mediator.GetMediator().AddChinaCard(DateTime.Now, Convert.ToByte(mHttpControl.Reader), name, "false", "", DateTime.Now, ""
              , card, "", DateTime.Now, DateTime.Now.AddYears(20), new byte[0], false, false);
                if (lEmployee == null)
                {
                    return new MHttpCardReturn(mHttpControl, "社保卡数据添加失败", 0);
                }
            }
            var Employee = HttpCardDataLoad.GetMHttpEmployee(lEmployee);
            //一代认为 卡号等于工号
            if (string.IsNullOrEmpty(Employee.CardNo) || Employee.CardNo == "0")
            { Employee.CardNo = Employee.PersonCode; }
            //员工数据
            mHttpControl.HttpEmployee = Employee;
            mHttpControl.EmpData = lEmployee;
            //获取刷卡事件
            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);

            var throughInfo = acs_ChinaCard.HttpAcsVerification(mHttpControl, Employee);
            if (throughInfo == null)
            { throughInfo = new MHttpCardReturn(mHttpControl, "1", Employee.PersonCode, mHttpControl.Reader.ToString(), mHttpControl.OpenTime, Employee.EmployeeName, mHttpControl.EventType); }
            mHttpControl.HttpCardReturn = throughInfo;
            return throughInfo;
        }
    }
}
