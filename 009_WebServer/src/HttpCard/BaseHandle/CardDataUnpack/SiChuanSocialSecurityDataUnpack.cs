/*
 * Customized BASE64 handling for social security card payloads. The decoded UTF-8 text is parsed
 * by SiChuanSocialSecurityCardUnpack.Unpack. A result with exactly two entries is read as a card
 * number and a name; any other payload goes to ORCode as a QR code. Card holders are looked up by
 * PersonCode without the encryption ChinaCard26 applies, are added when missing, and are verified
 * through acs_ChinaCard.
 */
using System;
using System.Collections;
using System.Text;
using WebServer.HttpCard.Acs;
using WebServer.HttpCard.Customized;
using WebServer.HttpCard.FaceHandle;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class SiChuanSocialSecurityDataUnpack: BaseDataUnpack
    {
        public override MHttpCardReturn BASE64(MHttpControl mHttpControl, string card)
        {
            byte[] bytes = HttpCardDataUnpack.Base64ToBytes(card);
            card =Encoding.UTF8.GetString(bytes);

            Hashtable h =SiChuanSocialSecurityCardUnpack.Unpack(card);

            if (h.Count == 2)
            {
                string PersonCode = APExternal.ToString(h["card"], "");
                string Name = APExternal.ToString(h["name"], "");

                card = PersonCode;

                Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", PersonCode, true);
                // Unknown holders are always added, without the AutoAddChinaCard or
                // collect-control checks of the base ID card paths. Only name and number are
                // known, so sex is "false", the other text fields and the photo are empty, and
                // validity runs 20 years from now.
                if(empData ==null || empData.Count==0)
                {
                    empData= Mediator.GetMediator().AddChinaCard(
                        DateTime.Now,
                        Convert.ToByte(mHttpControl.Reader),
                        Name, "false", "", DateTime.Now, "",
                        card,
                        "", DateTime.Now, DateTime.Now.AddYears(20), new byte[] { }, false, false);

                    if (empData == null)
                    {
                        return new MHttpCardReturn(mHttpControl, "社保卡数据添加失败", 0);
                    }
                }
                
                MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
                // CardNo falls back to PersonCode when it is empty or "0", so a record with no
                // card number is verified and reported under its PersonCode.
                if (string.IsNullOrEmpty(mEmp.CardNo) || mEmp.CardNo == "0")
                {
                    mEmp.CardNo = mEmp.PersonCode;
                }
                mHttpControl.HttpEmployee = mEmp;
                mHttpControl.EmpData = empData;
                
                mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
                MHttpCardReturn mHttpCardReturn = acs_ChinaCard.HttpAcsVerification(mHttpControl, mEmp);
                if (mHttpCardReturn == null)
                {
                     mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    mEmp.PersonCode, mHttpControl.Reader.ToString(), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
                }

                mHttpControl.HttpCardReturn = mHttpCardReturn;
                return mHttpCardReturn;

            }else
                return ORCode(mHttpControl, card);
        }

    }
}
