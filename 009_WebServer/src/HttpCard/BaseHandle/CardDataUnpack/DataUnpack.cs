/*
 * Turns each kind of credential a reader posts over HTTP (card number, ID card data, QR code, PIN,
 * fingerprint or face) and each pushed event or alarm record into an MHttpCardReturn. A credential
 * method first finds an employee row in MemoryTBHandle.VEmployee, sometimes after decoding,
 * encrypting or biometric matching. It copies that row onto the shared MHttpControl as
 * HttpEmployee and EmpData, sets EventType, and hands the control to one of the two verifier
 * fields. When the verifier returns null, the method builds the success reply itself. Lookup
 * failures return early with a failure reply and their own EventType.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using WebServer.HttpCard.Acs;
using WebServer.HttpCard.BaseHandle;
using WebServer.HttpCard.FaceHandle;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    /// <summary>
    /// Default handler that DataUnpackHandle returns when no customized subclass is configured or
    /// found; subclasses override single virtual methods and reuse the protected helpers.
    /// </summary>
    public class BaseDataUnpack
    {
        /// <summary>
        /// Verifier for the card, QR code, PIN, fingerprint and face paths; a non-null
        /// HttpAcsVerification result is returned to the caller unchanged.
        /// </summary>
        public BaseAcs baseAcs = new BaseAcs();
        /// <summary>
        /// Verifier for the ID card and social security paths instead of baseAcs, also used by the
        /// SiChuan subclass.
        /// </summary>
        public Acs_ChinaCard acs_ChinaCard = new Acs_ChinaCard();
        /// <summary>
        /// Maps a reader number to event type 11 or 10 for the device family. For 半快握手, reader 0
        /// gives 11 and any other reader gives 10. The six-bar types give 11 for readers 0 and 2
        /// and 10 for readers 1 and 3. The four-bar types give 11 for readers 0–3 and 10 for
        /// readers 4–7, so reader 5 gives 10. Readers outside those lists give 11, and unlisted
        /// device types use the 半快握手 rule. ORCode relies on the result being only 11 or 10.
        /// </summary>
        protected virtual int GetDoorReaderEventType(int deviceType, int Reader)
        {
            switch (deviceType)
            {
                case (int)GlobalEnum.DeviceTypeEnum.半快握手:
                    return Reader == 0 ? 11 : 10;
                case (int)GlobalEnum.DeviceTypeEnum.经典六杆:
                case (int)GlobalEnum.DeviceTypeEnum.理想六杆:
                    switch (Reader)
                    {
                        case 0:
                        case 2:
                            return 11;
                        case 1:
                        case 3:
                            return 10;
                        default:
                            return 11;
                    }
                case (int)GlobalEnum.DeviceTypeEnum.经典四杆:
                case (int)GlobalEnum.DeviceTypeEnum.理想四杆:
                    switch (Reader)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                            return 11;
                        case 4:
                        case 5:
                        case 6:
                        case 7:
                            return 10;
                        default:
                            return 11;
                    }
            }
            return Reader == 0 ? 11 : 10;
        }
        /// <summary>
        /// Picks the door index written into replies and door cache lookups: the six-bar and
        /// four-bar types report the control's DoorIndex, while 半快握手 and any unlisted device type
        /// report the reader number as text. SetAlarmRecord parses this text with byte.Parse, so
        /// there it must stay within 0–255.
        /// </summary>
        protected virtual string GetOpenDoorIndex(int deviceType, int Reader,int doorIndex)
        {
            switch (deviceType)
            {
                case (int)GlobalEnum.DeviceTypeEnum.半快握手:
                    return Reader.ToString();
                case (int)GlobalEnum.DeviceTypeEnum.经典六杆:
                case (int)GlobalEnum.DeviceTypeEnum.理想六杆:
                case (int)GlobalEnum.DeviceTypeEnum.经典四杆:
                case (int)GlobalEnum.DeviceTypeEnum.理想四杆:
                    return doorIndex.ToString();
            }
            return Reader.ToString();
        }

        /// <summary>
        /// Resolves a plain card number through the CardNo column. An unknown card gets event type
        /// 1 and a "0" reply that still carries the door index, and the raw number is written onto
        /// the control's existing HttpEmployee.
        /// </summary>
        public virtual MHttpCardReturn BaseCard(MHttpControl mHttpControl, string card)
        {
            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "无卡号", 0);
            }

            

            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", card, true);
            if (empData == null || empData.Count == 0)
            {
                mHttpControl.EventType = 1;
                mHttpControl.HttpEmployee.CardNo = card;

                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader,mHttpControl.DoorIndex), "0", "", 1);
            }

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;

            // EventType is set before verification so the verifier sees it on the control and the
            // success reply below reuses the same value.
            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
            MHttpCardReturn mHttpCardReturn = baseAcs.HttpAcsVerification(mHttpControl, mEmp);
            // A null result is treated as a pass: the reply is built here with status "1", the
            // card number, door index, the control's OpenTime and the employee name. Unlike the ID
            // card paths, BaseCard does not store the reply on mHttpControl.HttpCardReturn.
            if (mHttpCardReturn == null)
            {
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1", 
                    mEmp.CardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            return mHttpCardReturn;
        }
        /// <summary>
        /// Handles an ID card number posted as text. The lookup key is the encrypted number, so a
        /// PersonCode matches only if it was produced by the same EmpIdentityDataHandle.Encrypt.
        /// </summary>
        public virtual MHttpCardReturn ChinaCard26(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "无身份证号", 0);
            }

            string idCardNo = GlobalDataHandle.EmpIdentityDataHandle.Encrypt(card);
            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", idCardNo, true);

            // An unknown ID card is added only when AutoAddChinaCard is on and this control is a
            // collect control. Otherwise the control gets event type 1 and the refusal message
            // with status 1. The new record's fields come from baseData as parsed by
            // MHttpChinaCard26.
            if (empData == null || empData.Count == 0)
            {
                MHttpChinaCard mHttpChinaCard = new MHttpChinaCard26(baseData);
                if (mHttpChinaCard == null)
                {
                    return new MHttpCardReturn(mHttpControl, "身份证数据错误", 1);
                }
                
                if (AcsSystem.GlobalAPConfig.ChinaCard.DataModel.AutoAddChinaCard && MemoryTBHandle.CollectControl.IsCollectControl(mHttpControl.ControlID.ToString()))
                {
                    // isparent is true only for the 通讯服务器推送身份证号监护人 post type and is passed as
                    // AddChinaCard's last argument.
                    bool isparent = mHttpControl.PostType == (int)GlobalEnum.PostTypeEnum.通讯服务器推送身份证号监护人 ? true : false;
                    // AddChinaCard receives the raw card number, not the encrypted one; a null
                    // result aborts with the add-failure message and status 0.
                    empData = Mediator.GetMediator().AddChinaCard(
                      DateTime.Now,
                      Convert.ToByte(mHttpControl.Reader),
                      mHttpChinaCard.Name,
                      mHttpChinaCard.Sex,
                      mHttpChinaCard.Nation,
                      mHttpChinaCard.Birthday,
                      mHttpChinaCard.Address,
                      card,
                      mHttpChinaCard.Dept,
                      mHttpChinaCard.DateFrm,
                      mHttpChinaCard.DateTo,
                      mHttpChinaCard.PhotoData,
                       false, isparent
                      );

                    if (empData == null)
                    {
                        return new MHttpCardReturn(mHttpControl, "身份证数据添加失败", 0);
                    }
                }
                else
                {
                    mHttpControl.EventType = 1;
                    mHttpControl.HttpEmployee.CardNo = card;

                    return new MHttpCardReturn(mHttpControl, "此设备禁止添加身份证信息", 1);
                }
            }
          

            // The encrypted number replaces whatever CardNo the employee row held, so both the
            // verifier and the reply see the encrypted form.
            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mEmp.CardNo = idCardNo;
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;

            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
            MHttpCardReturn mHttpCardReturn = acs_ChinaCard.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    idCardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            // Stored on the control as well as returned, so code that holds mHttpControl can read
            // the outcome afterwards.
            mHttpControl.HttpCardReturn = mHttpCardReturn;
            return mHttpCardReturn;
        }
        /// <summary>
        /// Repeats ChinaCard26 step for step: encrypted PersonCode lookup, conditional auto-add
        /// from baseData parsed by MHttpChinaCard26, then acs_ChinaCard verification. A change made
        /// to one of the two methods does not reach the other.
        /// </summary>
        public virtual MHttpCardReturn SocialSecurityCard(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "无身份证号", 0);
            }

            string idCardNo = GlobalDataHandle.EmpIdentityDataHandle.Encrypt(card);
            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", idCardNo, true);

            if (empData == null || empData.Count == 0)
            {
                MHttpChinaCard mHttpChinaCard = new MHttpChinaCard26(baseData);
                if (mHttpChinaCard == null)
                {
                    return new MHttpCardReturn(mHttpControl, "身份证数据错误", 1);
                }

                if (AcsSystem.GlobalAPConfig.ChinaCard.DataModel.AutoAddChinaCard && MemoryTBHandle.CollectControl.IsCollectControl(mHttpControl.ControlID.ToString()))
                {
                    bool isparent = mHttpControl.PostType == (int)GlobalEnum.PostTypeEnum.通讯服务器推送身份证号监护人 ? true : false;
                    empData = Mediator.GetMediator().AddChinaCard(
                      DateTime.Now,
                      Convert.ToByte(mHttpControl.Reader),
                      mHttpChinaCard.Name,
                      mHttpChinaCard.Sex,
                      mHttpChinaCard.Nation,
                      mHttpChinaCard.Birthday,
                      mHttpChinaCard.Address,
                      card,
                      mHttpChinaCard.Dept,
                      mHttpChinaCard.DateFrm,
                      mHttpChinaCard.DateTo,
                      mHttpChinaCard.PhotoData,
                       false, isparent
                      );

                    if (empData == null)
                    {
                        return new MHttpCardReturn(mHttpControl, "身份证数据添加失败", 0);
                    }
                }
                else
                {
                    mHttpControl.EventType = 1;
                    mHttpControl.HttpEmployee.CardNo = card;

                    return new MHttpCardReturn(mHttpControl, "此设备禁止添加身份证信息", 1);
                }
            }


            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mEmp.CardNo = idCardNo;
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;

            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
            MHttpCardReturn mHttpCardReturn = acs_ChinaCard.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    idCardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            mHttpControl.HttpCardReturn = mHttpCardReturn;
            return mHttpCardReturn;
        }

        /// <summary>
        /// The base class answers this post type with a fixed message and status 1; because the
        /// method is virtual, a subclass can replace it.
        /// </summary>
        public virtual MHttpCardReturn TransparentTransmission(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            return new MHttpCardReturn(mHttpControl, "This feature requires customization to be enabled", 1);
        }
        /// <summary>
        /// Handles an ID card sent as an already parsed table, where a null or empty table returns
        /// status 0. Unlike ChinaCard26, the number from MHttpChinaCard28 is used without
        /// encryption, both for the PersonCode lookup and as CardNo. Auto-added records always pass
        /// true as AddChinaCard's last argument.
        /// </summary>
        public virtual MHttpCardReturn ChinaCard28(MHttpControl mHttpControl, Hashtable ChinaHs, Hashtable baseData)
        {
            if (ChinaHs == null || ChinaHs.Count == 0)
            {
                return new MHttpCardReturn(mHttpControl, "无身份证号", 0);
            }


            MHttpChinaCard mHttpChinaCard = new MHttpChinaCard28(ChinaHs);

            // A missing IdCardNo becomes an empty string and is still used as the lookup key.
            string IdCardNo = APExternal.ToString(mHttpChinaCard.IdCardNo, "");

            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("PersonCode", IdCardNo, true);

            if (empData == null || empData.Count == 0)
            {
                if (mHttpChinaCard == null)
                {
                    return new MHttpCardReturn(mHttpControl, "身份证数据错误", 1);
                }

                if (AcsSystem.GlobalAPConfig.ChinaCard.DataModel.AutoAddChinaCard && MemoryTBHandle.CollectControl.IsCollectControl(mHttpControl.ControlID.ToString()))
                {
                  
                    empData = Mediator.GetMediator().AddChinaCard(
                          DateTime.Now,
                          Convert.ToByte(mHttpControl.Reader),
                          mHttpChinaCard.Name,
                          mHttpChinaCard.Sex,
                          mHttpChinaCard.Nation,
                          mHttpChinaCard.Birthday,
                          mHttpChinaCard.Address,
                          IdCardNo,
                          mHttpChinaCard.Dept,
                          mHttpChinaCard.DateFrm,
                          mHttpChinaCard.DateTo,
                          mHttpChinaCard.PhotoData,
                           false, true
                          );

                    if (empData == null)
                    {
                        return new MHttpCardReturn(mHttpControl, "身份证数据添加失败", 0);
                    }
                }
                else
                {
                    mHttpControl.EventType = 1;
                    mHttpControl.HttpEmployee.CardNo = IdCardNo;

                    return new MHttpCardReturn(mHttpControl, "此设备禁止添加身份证信息", 1);
                }
            }

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mEmp.CardNo = IdCardNo;
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;

            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader);
            MHttpCardReturn mHttpCardReturn = acs_ChinaCard.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    IdCardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            mHttpControl.HttpCardReturn = mHttpCardReturn;
            return mHttpCardReturn;
        }

        /// <summary>
        /// Decodes a base64 payload and passes it on to ORCode. Only the first five bytes are
        /// tested for ASCII: a 12-byte payload is tested on bytes 0–4, and a 3-byte one on all
        /// three. If that test passes, the whole payload becomes UTF-8 text; otherwise the original
        /// base64 string reaches ORCode unchanged.
        /// </summary>
        public virtual MHttpCardReturn BASE64(MHttpControl mHttpControl, string card)
        {
            byte[] bytes = HttpCardDataUnpack.Base64ToBytes(card);
            int length= bytes.Length > 5 ? 5 : bytes.Length;
            if (HttpCardDataUnpack.IsASCII(bytes, length))
            {
                card = Encoding.UTF8.GetString(bytes);
            }
            return ORCode(mHttpControl, card);
           
        }

        /// <summary>
        /// Returns the configured BaseInterface AESKey, or the built-in default when that setting
        /// is null or empty; ORCode uses it to decrypt WXQRCode payloads.
        /// </summary>
        private string GetAesKey()
        {
            string key= GlobalAPConfig.BaseInterface.DataModel.AESKey;

            if (string.IsNullOrEmpty(key))
            {
                key = "YOUR_AES_KEY_16B";
            }
            return key;
        }

        /// <summary>
        /// Resolves a QR code to an employee. A payload carrying the WXQRCode marker is
        /// base64-decoded, decrypted with GetAesKey and parsed into a table whose Time and QRCode
        /// fields drive the rest; other text is used as the code directly. The code is then tried
        /// as a temporary QR code and, failing that, against the QRCode column. A match is verified
        /// through baseAcs with event type 32 or 33.
        /// </summary>
        public virtual MHttpCardReturn ORCode(MHttpControl mHttpControl, string card)
        {            
            if (card.Contains("WXQRCode"))
            {
                card = card.Replace("WXQRCode", "");
                // Convert.FromBase64String throws FormatException if the text left after removing
                // the marker is not valid base64, and that exception leaves this method.
                byte[] bytes = Convert.FromBase64String(card);

                int nOutLen = bytes.Length;
                bytes = GlobalData.dataEncryption.Decrypt(bytes, GetAesKey(), ref nOutLen);

                string qrCode = Encoding.UTF8.GetString(bytes);

                Hashtable qrData = APExternal.Decode(qrCode) as Hashtable;
                // If the decrypted text does not parse into a non-empty table, card keeps the
                // base64 text without the marker and is looked up below as an ordinary code.
                if (qrData != null && qrData.Count > 0)
                {
                    // Time works as an expiry: a packet passes only while its Time is later than
                    // now. A missing or unparsable Time defaults to ten seconds ago, so such a
                    // packet is rejected as expired with event type 34.
                    DateTime packetDTime= APExternal.ToDate(qrData["Time"], DateTime.Now.AddSeconds(-10));
                    if (packetDTime < DateTime.Now)
                    {
                        mHttpControl.EventType = 34;
                        MHttpCardReturn mHttpCardReturn = new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 34);
                        mHttpCardReturn.Card = "二维码已过期";
                        return mHttpCardReturn;
                    }
                    else
                    {
                        
                        // The inner QRCode field replaces the card text; if it is missing, card
                        // becomes empty and the check below returns status 0.
                        card = APExternal.ToString(qrData["QRCode"], "");
                    }



                }
            }

            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "无卡号", 0);
            }

           
            // Null characters, line feeds and carriage returns are removed after trimming,
            // including ones inside the text. Trim does not remove "\0", so "ABC\0" reaches the
            // Replace call and ends up as "ABC".
            string qRCode = card.Trim().Replace("\0", "");
            qRCode = qRCode.Replace("\n", "");
            qRCode = qRCode.Replace("\r", "");



            // Input made only of those characters ends here with event type 34 and the
            // unknown-data text in Card.
            if (string.IsNullOrEmpty(qRCode))
            {
                MHttpCardReturn mHttpCardReturn0 = new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 34);
                mHttpCardReturn0.Card = "未知数据";
                return mHttpCardReturn0;
            }


            // A non-empty value from VerificationQRCode is passed to GetEmpEmpIDData; an empty one
            // sends the code to the QRCode column lookup instead.
            string empLogID = TemporaryQRCode.VerificationQRCode(qRCode);
            Hashtable empData;
            if (!string.IsNullOrEmpty(empLogID))
            {
                empData = Mediator.GetMediator().GetEmpEmpIDData(empLogID);
            }
            else
            {
                empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("QRCode", qRCode, true);
            }

            if (empData == null || empData.Count == 0)
            {
                mHttpControl.EventType = 34;
                // Only the first 50 characters are kept on HttpEmployee.CardNo, so an 80-character
                // code is stored as its first 50.
                if (qRCode.Length > 50)
                {
                    qRCode = qRCode.Substring(0, 50);
                }
                mHttpControl.HttpEmployee.CardNo = qRCode;
                MHttpCardReturn mHttpCardReturn = new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 34);
                mHttpCardReturn.Card = "未知数据";
                return mHttpCardReturn;
            }

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            // CardNo is replaced with the employee's QRCode, so the verifier and the reply carry
            // the code instead of the card number.
            mEmp.CardNo = mEmp.QRCode;
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;
            // The reader mapping is used only as a two-way switch here: 11 becomes 32 and 10
            // becomes 33.
            mHttpControl.EventType = GetDoorReaderEventType(mHttpControl.DeviceType, mHttpControl.Reader) == 11 ? 32 : 33;
            MHttpCardReturn mHttpCardReturnOK = baseAcs.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturnOK == null)
            {
                mHttpCardReturnOK = new MHttpCardReturn(mHttpControl, "1",
                    mEmp.CardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            return mHttpCardReturnOK;
        }


        /// <summary>
        /// Looks up the PIN in the pin column. A miss returns event type 4, and a match is verified
        /// with event type 14 whatever the device type or reader.
        /// </summary>
        public virtual MHttpCardReturn Pin(MHttpControl mHttpControl, string pin)
        {
            if (string.IsNullOrEmpty(pin))
            {
                return new MHttpCardReturn(mHttpControl, "密码不能为空", 0);
            }

            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("pin", pin, true);
            if (empData == null || empData.Count == 0)
            {
                mHttpControl.EventType = 4;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 4);
            }

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;
            mHttpControl.EventType = 14;
            MHttpCardReturn mHttpCardReturn = baseAcs.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    mEmp.CardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            return mHttpCardReturn;
        }
        /// <summary>
        /// Fingerprint path: the template is base64-decoded and matched online by
        /// ComparativeFingerprint, which returns an employee id. An empty decode, an id of 0 or
        /// less, or an id with no employee row each return event type 103. EventType is not reset
        /// before verification, so baseAcs sees the value already on the control; only the pass
        /// path sets 102.
        /// </summary>
        public virtual MHttpCardReturn Finger(MHttpControl mHttpControl, string card)
        {
            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "指纹不能为空", 0);
            }

            byte[] bytes = HttpCardDataUnpack.DecodeBase64(card);
            if (bytes.Length == 0)
            {
                mHttpControl.EventType = 103;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 103);
            }
            int empId = Fingerprint.ZK.OnlineComparison.ComparativeFingerprint(bytes);
            if (empId <= 0)
            {
                mHttpControl.EventType = 103;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 103);
            }

            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeID",empId.ToString(), true);

            if (empData == null || empData.Count == 0)
            {
                mHttpControl.EventType = 103;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 103);
            }

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;
            MHttpCardReturn mHttpCardReturn = baseAcs.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpControl.EventType = 102;
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    mEmp.CardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            return mHttpCardReturn;
        }
        /// <summary>
        /// Face path: the JPEG data URI prefix is removed, and the rest is checked by CheckBase64
        /// and matched by HttpFaceHandle.GetEmpID. An empty id or a missing employee row returns
        /// event type 108. A pass sets 109 after verification, and as in Finger the verifier sees
        /// the control's earlier EventType.
        /// </summary>
        public virtual MHttpCardReturn Face(MHttpControl mHttpControl, string card)
        {
            if (string.IsNullOrEmpty(card))
            {
                return new MHttpCardReturn(mHttpControl, "人脸不能为空",0);
            }
            card = card.Replace("data:image/jpeg;base64,", "");
            string base64 = HttpCardDataUnpack.CheckBase64(card);
            if (string.IsNullOrEmpty(base64))
            {
                return new MHttpCardReturn(mHttpControl, "人脸数据异常", 0);
            }
            string empID = HttpFaceHandle.GetEmpID(base64);
            if (empID == "")
            {
                mHttpControl.EventType = 108;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 108);
            }

            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeID", empID, true);

            if (empData == null || empData.Count == 0)
            {
                mHttpControl.EventType = 108;
                return new MHttpCardReturn(mHttpControl, "0", "", GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), "0", "", 108);
            }
            
            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;
            MHttpCardReturn mHttpCardReturn = baseAcs.HttpAcsVerification(mHttpControl, mEmp);
            if (mHttpCardReturn == null)
            {
                mHttpControl.EventType = 109;
                mHttpCardReturn = new MHttpCardReturn(mHttpControl, "1",
                    mEmp.CardNo, GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex), mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType);
            }
            return mHttpCardReturn;
        }

        /// <summary>
        /// Acknowledges an event record pushed by the device. Record must run first, because the
        /// reply reads the HttpEmployee, EventType and OpenTime it leaves on the control. The
        /// IndexEvent value from baseData is passed into the reply.
        /// </summary>
        public virtual MHttpCardReturn CardRecord(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            Record(mHttpControl, card, baseData);
            
           
            return new MHttpCardReturnCardRecord(
                mHttpControl, APExternal.ToString(baseData["IndexEvent"], ""), "0",
                mHttpControl.HttpEmployee.CardNo,
                GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex),
                mHttpControl.OpenTime, mHttpControl.HttpEmployee.EmployeeName,
                mHttpControl.EventType
               
                );
        }

       
        /// <summary>
        /// Fills the control from an event record without running access verification. An unknown
        /// card still yields an employee built from an empty table. FaceSnap and ControlID are
        /// written into the employee table, and EventType and EventTime come from baseData, with
        /// EventTime defaulting to now. DoorData is fetched from the door cache by control id and
        /// door index.
        /// </summary>
        public virtual void Record(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            Hashtable empData = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", card, true);
            if(empData==null)
                empData = new Hashtable();

            MHttpEmployee mEmp = HttpCardDataLoad.GetMHttpEmployee(empData);
            mHttpControl.HttpEmployee = mEmp;
            mHttpControl.EmpData = empData;

            // APExternal.ToByte narrows the event type to a byte before it is stored in the
            // control's EventType.
            byte EventType = APExternal.ToByte(baseData["EventType"]);
            DateTime EventTime = APExternal.ToDate(baseData["EventTime"], DateTime.Now);
            empData["FaceSnap"] = APExternal.ToString(baseData["FaceSnap"], "");
            empData["ControlID"] = mHttpControl.ControlID;

            mHttpControl.EventTime = EventTime;
            mHttpControl.EventType = EventType;

            mHttpControl.DoorData = MemoryTBHandle.VDoor.GetCacheVDoor(mHttpControl.ControlID.ToString(), GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex));

        }

        /// <summary>
        /// Acknowledges an alarm record: SetAlarmRecord raises the alarm first, then the reply
        /// carries IndexAlarm from baseData with an empty card and name.
        /// </summary>
        public virtual MHttpCardReturn AlarmRecord(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            SetAlarmRecord(mHttpControl,card,baseData);

            return new MHttpCardReturnAlarmRecord(
               mHttpControl, APExternal.ToString(baseData["IndexAlarm"], ""), "0",
               "",
               GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex),
               mHttpControl.OpenTime, "",
               mHttpControl.EventType
              
               );
        }
        /// <summary>
        /// Here card holds the alarm code, not a card number. It must parse as an integer and fit
        /// in a byte, and so must the door index. "7" works. "" throws from int.Parse before
        /// EventType changes. "300" is stored in EventType and then throws from byte.Parse, so
        /// OnAlarmEvent is not called.
        /// </summary>
        public virtual void SetAlarmRecord(MHttpControl mHttpControl, string card, Hashtable baseData)
        {
            mHttpControl.EventType = int.Parse(card);
            Mediator mediator = Mediator.GetMediator();
            mediator.OnAlarmEvent(mHttpControl.Serial, DateTime.Now, 0, byte.Parse(mHttpControl.EventType.ToString()), byte.Parse(GetOpenDoorIndex(mHttpControl.DeviceType, mHttpControl.Reader, mHttpControl.DoorIndex)));
        }
    }
}
