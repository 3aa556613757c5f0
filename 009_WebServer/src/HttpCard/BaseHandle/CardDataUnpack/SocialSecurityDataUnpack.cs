/*
 * Handles a Base64 card payload at the door. A payload longer than 10 bytes, with 2 as its first
 * byte and 3 as its last, is treated as a social security card. Its number and name are unpacked,
 * the matching employee is found by PersonCode or created, and the access checks run through
 * acs_ChinaCard. Any other payload, or one that does not unpack into exactly two fields, goes to
 * ORCode. That payload is passed as decoded text when its first bytes are ASCII, and as the
 * original Base64 string otherwise.
 */
using APBase;
using System;
using System.Collections;
using System.Text;
using WebServer.HttpCard.Acs;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class SocialSecurityDataUnpack : BaseDataUnpack
    {
        public override MHttpCardReturn BASE64(MHttpControl mHttpControl, string card)
        {
            byte[] bytes = HttpCardDataUnpack.Base64ToBytes(card);
            if (bytes.Length > 10)
            {
                if (bytes[0] == 2 && bytes[bytes.Length - 1] == 3)
                {
                    Hashtable hashCard = Customized.SocialSecurityCardUnpack.Unpack(bytes);
                    // Anything other than exactly two unpacked entries falls through to the ORCode
                    // path below.
                    if (hashCard.Count == 2)
                    {
                        string socialSecurityCard = APExternal.ToString(hashCard["card"], "");
                        string socialSecurityName = APExternal.ToString(hashCard["name"], "");
                        card = socialSecurityCard;
                        // Employees are looked up by PersonCode using the card number.
                        Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", socialSecurityCard,true);
                        if (empData == null || empData.Count == 0)
                        {
                            // An unknown card is registered at once under the card's name and
                            // number, valid from now for 20 years.
                            empData = Mediator.GetMediator().AddChinaCard(System.DateTime.Now, Convert.ToByte(mHttpControl.Reader),
                                socialSecurityName, "false", "", System.DateTime.Now, "",
                                card, "", System.DateTime.Now, System.DateTime.Now.AddYears(20), new byte[] { }, false, false);
                            if (empData == null)
                            {
                                return new MHttpCardReturn(mHttpControl, "社保卡数据添加失败", 0);
                            }
                        }
                        MHttpEmployee mHttpEmployee = HttpCardDataLoad.GetMHttpEmployee(empData);
                        // An empty or "0" CardNo is replaced by PersonCode so that later checks
                        // and responses that read CardNo get the card number.
                        if (string.IsNullOrEmpty(mHttpEmployee.CardNo) || mHttpEmployee.CardNo == "0")
                        {
                            mHttpEmployee.CardNo = mHttpEmployee.PersonCode;
                        }
                        mHttpControl.HttpEmployee = mHttpEmployee;
                        mHttpControl.EmpData = empData;
                        // A default event type for this device and reader is set first; any check
                        // that refuses overwrites it.
                        mHttpControl.EventType = base.GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
                        MHttpCardReturn mHttpCardReturn = acs_ChinaCard.HttpAcsVerification(mHttpControl, mHttpEmployee);
                        // A null result means every check passed and no temperature response was
                        // produced, so a plain pass response with AcsRes "1" is built here.
                        if (mHttpCardReturn == null)
                        {
                            mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1", mHttpEmployee.PersonCode, mHttpControl.Reader.ToString(),
                                mHttpControl.OpenTime, mHttpEmployee.EmployeeName, mHttpControl.EventType, "", "");
                        }
                        mHttpControl.HttpCardReturn = mHttpCardReturn;
                        return mHttpCardReturn;
                    }
                }
            }
            // At most the first 5 bytes are tested. For example, a 3-byte payload tests all 3.
            int num = bytes.Length > 5 ? 5 : bytes.Length;
            if (HttpCardDataUnpack.IsASCII(bytes, num))
            {
                card = System.Text.Encoding.UTF8.GetString(bytes);
            }
            return ORCode(mHttpControl, card);
        }
    }
}
