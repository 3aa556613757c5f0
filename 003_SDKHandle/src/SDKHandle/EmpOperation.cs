/*
 * Pushes a batch of employee records to an access-control device through CHCNetSDK in three
 * stages. It first deletes the matching users, then streams card records one at a time over a
 * remote-config session, then uploads one face photo per acknowledged card over a second session.
 * Control moves through SDK callbacks: each card reply triggers the next card, and the card
 * session's overall success raises empOk, while face replies raise ok. A background loop in
 * SendFaceTask polls those two flags to start and advance the face uploads, and ends the job after
 * 1000 idle polls. Progress counters, the isLock guard and the open session handles are instance
 * fields shared by the caller, the SDK callbacks and that loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using ACSHKFACE.SDKHandle.Model;
using AcsSystem;
using CHCNet;

namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// One instance is bound to one logged-in device through m_lUserID, and isLock lets only one
    /// batch run on it at a time.
    /// </summary>
    public class EmpOperation
    {
        /// <summary>
        /// Per-device log created from the serial given to the constructor; BatchAddEmpInfo clears
        /// it with DeleteTXT at the start of each batch.
        /// </summary>
        public ACSHKLog log;

        /// <summary>
        /// Capacity of m_struCardInfo; a batch with more valid cards than this makes
        /// BatchAddEmpInfo throw on the array index, which its catch reports before unlocking.
        /// </summary>
        public const int iMaxCardNum = 100100;
        public const int MAX_RESEND_CARD_TIME = 5;

        public int m_iEncodeType;
        /// <summary>
        /// Number of valid cards staged in m_struCardInfo; Add and SendFirstCard do nothing when it
        /// is 0, and SendNextCard stops once m_dwSendIndex reaches it.
        /// </summary>
        public uint m_dwCardNum;
        public bool m_BSendSel;
        /// <summary>
        /// Index in m_struCardInfo of the card most recently sent; SendFirstCard resets it to 0 and
        /// SendNextCard advances it from the card callback.
        /// </summary>
        public uint m_dwSendIndex;
        public double dm_dwSendIndex;
        public int m_iLastCardSendTime;
        public bool m_bSendOne;

        /// <summary>
        /// Copy of the card currently being sent, kept so a rejected send can report its card
        /// number.
        /// </summary>
        private CHCNetSDK.NET_DVR_CARD_CFG_V50 m_struNowSendCard;
        /// <summary>
        /// Delegates are held in static fields so they stay reachable while native code may still
        /// call them, since a collected delegate cannot be invoked from native code.
        /// </summary>
        private static CHCNetSDK.RemoteConfigCallback g_fSetGatewayCardCallback;
        private static CHCNetSDK.RemoteConfigCallback g_fSetFaceParamCallback;

        /// <summary>
        /// Set for the whole batch by BatchAddEmpInfo and cleared only when SendFaceTask finishes
        /// or setup throws, so a second call in between is refused with a message.
        /// </summary>
        private bool isLock = false;
        /// <summary>
        /// Index into dEmpList of the next employee AddNextFace will try; AddFaceTask handles index
        /// 0 and sets this to 1.
        /// </summary>
        private int InedxFace = 0;

        public string serial = "";
        /// <summary>
        /// Flags raised by callbacks and consumed by SendFaceTask: ok means the previous face step
        /// is done or skipped, and empOk means the card session reported overall success so face
        /// uploads may begin.
        /// </summary>
        bool ok = false;
        bool empOk = false;

        public int m_lUserID = -1;
        public int m_lGetCardCfgHandle = -1;
        /// <summary>
        /// Session handles use -1 for no open session; Add and AddFace stop any open one before
        /// starting another and reset the handle only when the stop succeeds.
        /// </summary>
        public int m_lSetCardCfgHandle = -1;
        public int m_lSetFaceCfgHandle = -1;
        public int m_iSelectIndex = -1;

        /// <summary>
        /// Cards staged for sending, filled from index 0 with only the valid entries of the batch.
        /// </summary>
        private CHCNetSDK.NET_DVR_CARD_CFG_V50[] m_struCardInfo = new CHCNetSDK.NET_DVR_CARD_CFG_V50[iMaxCardNum];
        /// <summary>
        /// Card numbers the device acknowledged during the card pass, used as a set with value 1;
        /// faces are uploaded only for entries whose card number is a key here.
        /// </summary>
        private Hashtable finishCardNo = new Hashtable();

        private List<Hashtable> dEmpList = new List<Hashtable>();
        /// <summary>
        /// Upper limit for card validity end times; SetData clamps any later eTime to it.
        /// </summary>
        private DateTime dbTime = DateTime.Parse("2035-12-31 23:59:59");

        /// <summary>
        /// Idle counter for SendFaceTask; callbacks and step starts reset it to 0, and reaching
        /// 1000 ends the job, while countOutOK keeps the loop alive until then.
        /// </summary>
        int countOut = 0;
        bool countOutOK = false;

        /// <summary>
        /// maxEmpCount first holds the input list size and later the valid-card count; indexCount
        /// counts AddFace calls, while succCard and succFace count card acks and face data replies
        /// for progress and the final summary.
        /// </summary>
        double maxEmpCount = 0;
        double indexCount = 0;
        double succCard = 0;
        double succFace = 0;

        /// <summary>
        /// empFaceCount is twice the input list size and indexEmpFaceCount counts card acks plus
        /// face replies, so their ratio is the percent sent with SendCmdStatus; for example, 50
        /// employees give 100, and 50 card acks report 50.
        /// </summary>
        double empFaceCount = 0;
        double indexEmpFaceCount = 0;

        /// <summary>
        /// Binds the instance to a logged-in device and creates its log; the serial passed here
        /// only names the log, while the one reported with SendCmdStatus is set by BatchAddEmpInfo.
        /// </summary>
        public EmpOperation(int userid, string Serial)
        {
            m_lUserID = userid;
            countOutOK = true;
            log = new ACSHKLog(Serial);
        }

        /// <summary>
        /// 轮询卡下发任务
        /// </summary>
        private void SendFaceTask()
        {
            // Runs on a background task started by BatchAddEmpInfo and exits only once the idle
            // limit has been hit.
            while (countOutOK)
            {
                // empOk is raised once per batch, by the card callback's overall success status,
                // and starts the face pass at the first employee.
                if (empOk)
                {
                    empOk = false;
                    AddFaceTask();
                    countOut = 0;
                }

                // ok is raised each time a face step finishes or is skipped, so each loop turn
                // advances by at most one further employee.
                if (ok)
                {
                    ok = false;
                    AddNextFace();
                    countOut = 0;
                }
                else
                {
                    // With a 10 ms sleep per idle turn, 1000 turns means roughly 10 seconds or
                    // more with no callback or step activity; a finished list, a zero-card batch
                    // or a silent device all end the job this way.
                    countOut++;
                    if (countOut == 1000)
                    {
                        // Stopping the loop, reporting 100 and clearing isLock and
                        // GlobalManagement.IsOK releases the instance so BatchAddEmpInfo can start
                        // another batch.
                        countOutOK = false;
                        string str = string.Format("人脸信息下载任务执行完成...卡数量{0},人脸数量{1}", succCard.ToString("0"), succFace.ToString("0"));
                        MessageHandble.SendMessage(str);
                        MessageHandble.SendCmdStatus(serial, "100");
                        this.log.SetLog(str);
                        isLock = false;
                        GlobalManagement.IsOK = false;

                    }
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// 批量添加卡信息
        /// </summary>
        /// <param name="empList"></param>
        public void BatchAddEmpInfo(List<Hashtable> empList, string Serial)
        {
            try
            {
                if (!isLock)
                {
                    GlobalManagement.IsOK = true;

                    this.log.DeleteTXT();

                    serial = Serial;
                    MessageHandble.SendMessage("下载任务开始...");
                    MessageHandble.SendCmdStatus(serial, "1");

                    isLock = true;

                    countOutOK = true;

                    // The caller's list is used directly, and its card numbers are rewritten in
                    // place below.
                    dEmpList = empList;
                    maxEmpCount = empList.Count;

                    // Computed from the full list before filtering, so invalid entries are counted
                    // too.
                    empFaceCount = maxEmpCount * 2;
                    indexEmpFaceCount = 0;

                    indexCount = 0;
                    succCard = 0;
                    succFace = 0;

                    dm_dwSendIndex = 0;

                    //批量删除卡(每500条执行一次)
                    int i = 0;

                    // Card numbers are left-padded with zeros to at least 10 characters; for
                    // example, 1234 becomes 0000001234, and this padded form is what gets staged,
                    // looked up in finishCardNo and sent with faces.
                    for (int k = 0; k < dEmpList.Count; k++)
                    {
                        dEmpList[k]["byCardNo"] = DataHandble.ToString(dEmpList[k]["byCardNo"],"").PadLeft(10,'0');
                    }

                    var temdp2 = new List<Hashtable>();
                    // Old users are deleted synchronously in chunks of 500 before any card is
                    // sent; for example, 1200 entries make calls of 500, 500 and 200.
                    foreach (var item in dEmpList)
                    {
                        countOut = 0;
                        i++;
                        temdp2.Add(item);
                        if (i == 500)
                        {
                            i = 0;
                            this.DeleteCardInfo(temdp2);
                            temdp2 = new List<Hashtable>();
                        }
                    }
                    if (temdp2.Count>0) 
                    {
                        this.DeleteCardInfo(temdp2);
                    }

                    // Acknowledged card numbers from a previous batch are discarded.
                    finishCardNo = new Hashtable();

                    //获取人证合一数据
                    m_struCardInfo = new CHCNetSDK.NET_DVR_CARD_CFG_V50[iMaxCardNum];
                    int iNum = 0;
                    // Only entries whose byCardValid is the string 1 are staged; the others stay
                    // in dEmpList but are never acknowledged, so the face pass skips them.
                    foreach (var item in dEmpList)
                    {
                        if (DataHandble.ToString(item["byCardValid"], "") == "1")
                        {
                            m_struCardInfo[iNum] = SetData(item);
                            iNum++;
                        }
                    }
                    m_dwCardNum = (uint)iNum;
                    // From here maxEmpCount is the valid-card count, which is the divisor for card
                    // progress.
                    maxEmpCount = iNum;

                    countOut = 0;
                    // The polling loop starts before the card pass; if Add opens no session, the
                    // loop still ends the job through its idle limit.
                    Task.Factory.StartNew(SendFaceTask);
                    this.Add();
                    countOut = 0;
                }
                else
                {
                    MessageHandble.SendMessage("下载任务执行中 请勿重复点击");
                }
            }
            catch (Exception ex)
            {
                isLock = false;
                MessageHandble.SendMessage(ex.Message);
            }
        }

        /// <summary>
        /// 组装卡信息
        /// </summary>
        private CHCNetSDK.NET_DVR_CARD_CFG_V50 SetData(Hashtable hs)
        {
            // Builds one card record from an employee entry, with card type 1, the first door
            // right and the first two plan slots set to 1 and 2.
            CHCNetSDK.NET_DVR_CARD_CFG_V50 struCardInfo = new CHCNetSDK.NET_DVR_CARD_CFG_V50();
            struCardInfo.Init();
            struCardInfo.dwModifyParamType = DefaultData.dwModifyParamType;
            // CopyTo throws if the UTF-8 card number is longer than byCardNo, which aborts the
            // whole batch setup.
            Encoding.UTF8.GetBytes(DataHandble.ToString(hs["byCardNo"], "")).CopyTo(struCardInfo.byCardNo, 0);
            struCardInfo.byCardValid = DataHandble.ToByte(DataHandble.ToString(hs["byCardValid"], ""), 0);
            struCardInfo.byCardType = 1;
            struCardInfo.byLeaderCard = 0;
            struCardInfo.byUserType = 0;
            struCardInfo.byDoorRight[0] = 1;

            // An eTime or sTime that cannot be converted falls back to DateTime.Now, the default
            // passed in, before the end time is clamped to dbTime.
            DateTime endTime = DataHandble.ToDateTime(hs["eTime"], DateTime.Now);
            if (endTime > dbTime)
            {
                endTime = dbTime;
            }
            struCardInfo.struValid = DataHandble.GetStruValid(DataHandble.ToDateTime(hs["sTime"], DateTime.Now), endTime);

            struCardInfo.wCardRightPlan[0] = 1;
            struCardInfo.wCardRightPlan[1] = 2;
            struCardInfo.dwMaxSwipeTime = 0;
            struCardInfo.dwSwipeTime = 0;
            struCardInfo.wRoomNumber = 0;
            struCardInfo.wFloorNumber = 0;
            // A non-numeric employee number leaves dwEmployeeNo at 0, because TryParse writes 0
            // when it fails.
            uint.TryParse(DataHandble.ToString(hs["dwEmployeeNo"], ""), out struCardInfo.dwEmployeeNo);
            Encoding.UTF8.GetBytes(DataHandble.ToString(hs["byTempName"], "")).CopyTo(struCardInfo.byName, 0);
            // dwSize carries the marshaled size of the whole struct.
            struCardInfo.dwSize = (uint)Marshal.SizeOf(struCardInfo);
            return struCardInfo;
        }

        /// <summary>
        /// 添加批量卡下载
        /// </summary>
        public void Add()
        {
            if (-1 != m_lSetCardCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle))
                {
                    m_lSetCardCfgHandle = -1;
                }
            }
            // With no valid cards no session is opened and empOk is never raised, so the job ends
            // through the idle limit in SendFaceTask.
            if (m_dwCardNum < 1)
            {
                return;
            }

            //分配远程配置结构体的内存空间
            CHCNetSDK.NET_DVR_CARD_CFG_COND struCardCfgCond = new CHCNetSDK.NET_DVR_CARD_CFG_COND();

            // 初始化结构体
            struCardCfgCond.dwSize = (uint)Marshal.SizeOf(struCardCfgCond);
            struCardCfgCond.dwCardNum = m_dwCardNum;
            UInt16.TryParse("0", out struCardCfgCond.wLocalControllerID);
            struCardCfgCond.byCheckCardNo = 1;

            int dwSize = Marshal.SizeOf(struCardCfgCond);
            // The condition struct is copied to unmanaged memory for the call and freed on both
            // the failure and success paths.
            IntPtr ptrStruCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struCardCfgCond, ptrStruCond, false);

            g_fSetGatewayCardCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetGatewayCardCallback);
            // Opens a NET_DVR_SET_CARD_CFG_V50 session whose replies arrive in
            // ProcessSetGatewayCardCallback, which drives the rest of the card pass.
            m_lSetCardCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(m_lUserID, CHCNetSDK.NET_DVR_SET_CARD_CFG_V50, ptrStruCond, dwSize, g_fSetGatewayCardCallback, IntPtr.Zero);
            if (-1 == m_lSetCardCfgHandle)
            {
                string str = string.Format("打开设备远程配置失败, 错误码 {0}", CHCNetSDK.NET_DVR_GetLastError());
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                Marshal.FreeHGlobal(ptrStruCond);
                return;
            }
            MessageHandble.SendMessage("开始下载...");
            Marshal.FreeHGlobal(ptrStruCond);//释放资源

            // Only the first card is sent here; each later card is sent from the callback after
            // the previous one is answered, so one card is outstanding at a time.
            if (!SendFirstCard())
            {
                CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetCardCfgHandle);
                m_lSetCardCfgHandle = -1;
                return;
            }
        }

        #region "定位下发卡信息处理"
        /// <summary>
        /// 发送第一张卡信息
        /// </summary>
        /// <returns>TRUE-发送成功，FALSE-发送失败</returns>
        private bool SendFirstCard()
        {
            // Resets both send indices and sends m_struCardInfo[0] through a temporary unmanaged
            // buffer; false means no session, no cards or a rejected send, after which Add closes
            // the session.
            if (-1 == m_lSetCardCfgHandle)
            {
                return false;
            }
            m_dwSendIndex = 0;
            dm_dwSendIndex = 0;

            if (m_dwCardNum < 1)
            {
                return false;
            }

            m_struNowSendCard = m_struCardInfo[m_dwSendIndex];
            //初始化结构体size,公共参数
            uint dwSendBufLen = (uint)Marshal.SizeOf(m_struNowSendCard);
            IntPtr ptrSendBuf = Marshal.AllocHGlobal((Int32)dwSendBufLen);
            Marshal.StructureToPtr(m_struNowSendCard, ptrSendBuf, false);
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetCardCfgHandle, (uint)CHCNetSDK.LONG_CFG_SEND_DATA_TYPE_ENUM.ENUM_ACS_SEND_DATA, ptrSendBuf, dwSendBufLen))
            {
                Marshal.FreeHGlobal(ptrSendBuf);//释放资源
                string str = null;

                str = string.Format("下发失败,卡号:{0}", Encoding.UTF8.GetString(m_struNowSendCard.byCardNo));
                this.log.SetLog(str);
                return false;
            }
            Marshal.FreeHGlobal(ptrSendBuf);//释放资源

            return true;
        }

        /// <summary>
        /// 远程配置卡下载回调函数-不做数据处理，直接读取
        /// </summary>
        /// <param name="dwType"></param>
        /// <param name="lpBuffer"></param>
        /// <param name="dwBufLen"></param>
        /// <param name="pUserData"></param>
        private void ProcessSetGatewayCardCallback(uint dwType, IntPtr lpBuffer, uint dwBufLen, IntPtr pUserData)
        {
            // Any card reply resets the idle counter so SendFaceTask does not end the job while
            // cards are still arriving.
            countOut = 0;
            //数据结构的方式 unStatus 暂时跳过
            uint iStatus = (uint)Marshal.ReadInt64(lpBuffer);

            // A processing reply holds a 4-byte status followed by a 32-byte card number, read as
            // ASCII with trailing NULs trimmed.
            if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_PROCESSING)
            {
                byte[] CardNo = new byte[36];
                Marshal.Copy(lpBuffer, CardNo, 0, 36);
                byte[] CardNo2 = new byte[32];
                Array.Copy(CardNo, 4, CardNo2, 0, 32);
                String sCardNo = Encoding.ASCII.GetString(CardNo2).TrimEnd('\0');

                string str = null;
                // Card progress uses the index of the card just answered, so it lags by one; with
                // 4 cards the first ack shows 0% and the last 75%.
                double pos = m_dwSendIndex / maxEmpCount;

                if (m_bSendOne)
                {
                    str = string.Format("下发成功,卡号:{0}", sCardNo);
                    m_bSendOne = false;
                }
                else
                {
                    str = string.Format("下发成功,卡号:{0}", sCardNo);
                }
                succCard++;

                MessageHandble.SendMessage(str + " " + (pos * 100).ToString() + "%");
                indexEmpFaceCount++;
                MessageHandble.SendCmdStatus(serial, (indexEmpFaceCount / empFaceCount * 100).ToString("0"));

                // Recording the number here is what lets the face pass upload a photo for this
                // card.
                finishCardNo[sCardNo] = 1;
                SendNextCard();
            }
            else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_FAILED)
            {
                // A failure reply holds the status, then a 4-byte device error code at offset 4,
                // then the 32-byte card number at offset 8; the card is not added to finishCardNo,
                // so its face is skipped, and the pass moves on.
                byte[] szCardID = new byte[40];
                Marshal.Copy(lpBuffer, szCardID, 0, 40);
                byte[] FAIL = new byte[4];
                Array.Copy(szCardID, 4, FAIL, 0, 4);
                int sFAIL = BitConverter.ToInt32(FAIL, 0);
                byte[] CardNo = new byte[32];
                Array.Copy(szCardID, 8, CardNo, 0, 32);
                String sCardNo = Encoding.ASCII.GetString(CardNo).TrimEnd('\0');

                string str = null;
                str = string.Format("卡号下载失败,卡号:{0},设备错误码:{1}", sCardNo, sFAIL);

                this.log.SetLog(str);
                MessageHandble.SendMessage(str);

                SendNextCard();
            }
            else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_SUCCESS)
            {
                // Overall success ends the card pass, and raising empOk hands control to
                // SendFaceTask for the face uploads.
                MessageHandble.SendMessage("卡号信息下载完成,即将开始下载人脸信息...");
                empOk = true;
            }
            else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_EXCEPTION)
            {
                // On an exception status the pass moves on to the next card rather than stopping.
                uint iErr = CHCNetSDK.NET_DVR_GetLastError();
                MessageHandble.SendMessage("设备回调异常:" + iStatus.ToString());
                SendNextCard();
            }
        }

        /// <summary>
        /// 删除旧卡号
        /// </summary>
        public void DeleteCardInfo(List<Hashtable> empList)
        {
            if (empList.Count == 0)
            {
                return;
            }

            MessageHandble.SendMessage("开始删除旧卡...数量" + empList.Count.ToString());

            // Two 1024-byte buffers, zeroed byte by byte, receive the response body and status.
            IntPtr lpGetCardCfgCondBuffer = Marshal.AllocHGlobal(1024);
            IntPtr pDeleteCardSucc = Marshal.AllocHGlobal(1024);

            for (int i = 0; i < 1024; i++)
            {
                Marshal.WriteByte(lpGetCardCfgCondBuffer, i, 0);
                Marshal.WriteByte(pDeleteCardSucc, i, 0);
            }

            CHCNetSDK.NET_DVR_XML_CONFIG_INPUT xmlInput = new CHCNetSDK.NET_DVR_XML_CONFIG_INPUT();
            CHCNetSDK.NET_DVR_XML_CONFIG_OUTPUT xmlOutput = new CHCNetSDK.NET_DVR_XML_CONFIG_OUTPUT();

            //URL
            var url = "PUT /ISAPI/AccessControl/UserInfo/Delete?format=json";
            // The request is an ISAPI call sent through NET_DVR_STDXMLConfig, with method and path
            // in one ANSI string and a 60-second receive timeout.
            IntPtr ptrUrl = Marshal.StringToHGlobalAnsi(url);
            xmlInput.dwSize = (uint)Marshal.SizeOf(xmlInput);
            xmlInput.lpRequestUrl = ptrUrl;
            xmlInput.dwRequestUrlLen = (uint)url.Length;
            xmlInput.dwRecvTimeOut = 60000;

            //Input 参数
            DeleteCardMode.CUserInfoDelCond cUserInfoDelCond = new DeleteCardMode.CUserInfoDelCond();
            cUserInfoDelCond.UserInfoDelCond = new DeleteCardMode.CUserInfoDelCondContent();
            cUserInfoDelCond.UserInfoDelCond.EmployeeNoList = new List<DeleteCardMode.CEmployeeNoList>();
            foreach (var item in empList)
            {
                // Each entry contributes its dwEmployeeNo value, so users are deleted by employee
                // number, not by card number.
                string sCardNo = DataHandble.ToString(item["dwEmployeeNo"], "");

                DeleteCardMode.CEmployeeNoList cEmployeeNo = new DeleteCardMode.CEmployeeNoList();

                cEmployeeNo.employeeNo = sCardNo;
                cUserInfoDelCond.UserInfoDelCond.EmployeeNoList.Add(cEmployeeNo);
            }

            // APJson.ModelToJson turns the DeleteCardMode objects into the request body.
            string sInput = APJson.ModelToJson(cUserInfoDelCond);
            IntPtr ptrByte = Marshal.StringToHGlobalAnsi(sInput);
            xmlInput.lpInBuffer = ptrByte;
            xmlInput.dwInBufferSize = (uint)sInput.Length;


            //Output参数
            xmlOutput.dwSize = (uint)Marshal.SizeOf(xmlOutput);
            xmlOutput.lpOutBuffer = lpGetCardCfgCondBuffer;
            xmlOutput.dwOutBufferSize = 1024;
            xmlOutput.lpStatusBuffer = pDeleteCardSucc;
            xmlOutput.dwStatusSize = 1024;

            // The input and output structs are marshaled only after all their pointers are filled
            // in, since StructureToPtr copies the field values at that moment.
            IntPtr ptrXmlInput = Marshal.AllocHGlobal(Marshal.SizeOf(xmlInput));
            Marshal.StructureToPtr(xmlInput, ptrXmlInput, false);

            IntPtr ptrXmlOutput = Marshal.AllocHGlobal(Marshal.SizeOf(xmlOutput));
            Marshal.StructureToPtr(xmlOutput, ptrXmlOutput, false);


            // A failed delete is reported but does not stop the batch, and card sending proceeds
            // either way.
            if (!CHCNetSDK.NET_DVR_STDXMLConfig(m_lUserID, ptrXmlInput, ptrXmlOutput))
            {
                MessageHandble.SendMessage(string.Format("删除卡信息失败,错误代码={0}", CHCNetSDK.NET_DVR_GetLastError()));
            }
            else
            {
                MessageHandble.SendMessage(string.Format("删除旧卡成功..."));
            }

            // All six unmanaged blocks are freed after the call on both outcomes.
            Marshal.FreeHGlobal(lpGetCardCfgCondBuffer);
            Marshal.FreeHGlobal(pDeleteCardSucc);
            Marshal.FreeHGlobal(ptrByte);
            Marshal.FreeHGlobal(ptrXmlInput);
            Marshal.FreeHGlobal(ptrXmlOutput);
            Marshal.FreeHGlobal(ptrUrl);
        }

        /// <summary>
        /// 发送下一张卡
        /// </summary>
        /// <returns></returns>
        private bool SendNextCard()
        {
            if (-1 == m_lSetCardCfgHandle)
            {
                return false;
            }

            // Called from the card callback for every reply except overall success; once the index
            // reaches m_dwCardNum nothing more is sent and true is returned.
            m_dwSendIndex++;
            dm_dwSendIndex++;

            if (m_dwSendIndex >= m_dwCardNum)
            {
                string str = string.Format("下载完成卡数量 {0}", m_dwCardNum);
                MessageHandble.SendMessage(str);
                return true;
            }

            m_struNowSendCard = m_struCardInfo[m_dwSendIndex];
            uint dwSendBufLen = (uint)Marshal.SizeOf(m_struNowSendCard);
            IntPtr ptrSendBuf = Marshal.AllocHGlobal((Int32)dwSendBufLen);
            Marshal.StructureToPtr(m_struNowSendCard, ptrSendBuf, false);
            // A rejected send is logged and returns false, and the callback ignores that return
            // value.
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetCardCfgHandle, (uint)CHCNetSDK.LONG_CFG_SEND_DATA_TYPE_ENUM.ENUM_ACS_SEND_DATA, ptrSendBuf, dwSendBufLen))
            {
                Marshal.FreeHGlobal(ptrSendBuf);
                string str = string.Format("下载失败,卡号:{0}", Encoding.UTF8.GetString(m_struNowSendCard.byCardNo).TrimEnd('\0'));
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                return false;
            }
            Marshal.FreeHGlobal(ptrSendBuf);
            return true;
        }
        #endregion

        #region "人脸信息下发"

        private void ProcessSetFaceParamCallback(uint dwType, IntPtr lpBuffer, uint dwBufLen, IntPtr pUserData)
        {
            String text = "";
            // Status replies carry a 4-byte status code, while data replies carry a
            // NET_DVR_FACE_PARAM_STATUS for the card.
            if (dwType == (uint)CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_STATUS)
            {
                // 读取状态码（dwType==0时lpBuffer是DWORD指针）
                uint iStatus = (uint)Marshal.ReadInt32(lpBuffer);
                // 根据状态码生成提示文本
                if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_PROCESSING) // 请求正在处理中
                {
                    text = "SetFaceParam Processing";
                }
                else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_FAILED) // 配置失败
                {
                    // pUserData is the GCHandle that AddFace allocated for the card number string,
                    // so Target yields that card number.
                    object data = GCHandle.FromIntPtr(pUserData).Target;
                    // Face progress is AddFace calls over acknowledged cards; for example, the 3rd
                    // face out of 10 cards shows 30%.
                    double pos = indexCount / succCard;
                    text = "下载人脸信息失败-卡号：" + data.ToString() + " " + (pos * 100).ToString() + "%";
                    MessageHandble.SendMessage(text);
                    // Both failure and success only raise ok, and the next face is started by
                    // SendFaceTask rather than from this callback.
                    ok = true;
                }
                else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_SUCCESS) // 配置成功
                {
                    ok = true;
                }
                else if (iStatus == (uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_EXCEPTION) // 设备异常
                {
                    MessageHandble.SendMessage("下载人脸设备反馈状态异常...");
                    // An exception status advances directly from the callback instead of going
                    // through ok.
                    AddNextFace();
                }
            }
            else if (dwType == (uint)CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_DATA)
            {
                CHCNetSDK.NET_DVR_FACE_PARAM_STATUS replyStatus = (CHCNetSDK.NET_DVR_FACE_PARAM_STATUS)Marshal.PtrToStructure(lpBuffer, typeof(CHCNetSDK.NET_DVR_FACE_PARAM_STATUS));

                object data = GCHandle.FromIntPtr(pUserData).Target;

                double pos = indexCount / succCard;
                text = ",下载进度:" + (pos * 100).ToString("0.00") + "%";
                // Every data reply counts as a sent face, whatever its reader status, and also
                // advances the overall percent.
                succFace++;

                String text2 = "卡号:" + data.ToString() + ",下载人脸返回信息: " + GetFaceParamStatusString(replyStatus.byCardReaderRecvStatus[0]);
                // Only reader 0's status is read, matching the single reader enabled in AddFace,
                // and status 1 is not logged.
                if (replyStatus.byCardReaderRecvStatus[0] != 1)
                {
                    this.log.SetLog(text2);
                }
                MessageHandble.SendMessage(text2 + text);

                indexEmpFaceCount++;
                MessageHandble.SendCmdStatus(serial, (indexEmpFaceCount / empFaceCount * 100).ToString("0"));
            }
        }

        /// <summary>
        /// 设备状态码转换
        /// </summary>
        /// <param name="dwType"></param>
        /// <returns></returns>
        private String GetFaceParamStatusString(byte dwType)
        {
            // Maps the reader status byte to display text; 4 and any value above 17 fall to the
            // default, which shows the raw code.
            string type = "";
            switch (dwType)
            {
                case 0:
                    type = "失败";
                    break;
                case 1:
                    type = "成功";
                    break;
                case 2:
                    type = "重试或人脸质量差";
                    break;
                case 3:
                    type = "内存已满";
                    break;
                case 5:
                    type = "非法人脸ID";
                    break;
                case 6:
                    type = "算法建模失败";
                    break;
                case 7:
                    type = "未下发卡权限";
                    break;
                case 8:
                    type = "未定义(保留)";
                    break;
                case 9:
                    type = "人眼间距小";
                    break;
                case 10:
                    type = "图片数据长度小于1KB";
                    break;
                case 11:
                    type = "图片格式不符(png/jpg/bmp)";
                    break;
                case 12:
                    type = "图片像素数量超过上限";
                    break;
                case 13:
                    type = "图片像素数量低于下限";
                    break;
                case 14:
                    type = "图片信息校验失败";
                    break;
                case 15:
                    type = "图片解码失败";
                    break;
                case 16:
                    type = "人脸检测失败";
                    break;
                case 17:
                    type = "人脸评分失败";
                    break;
                default:
                    type = "意外的状态码：" + dwType.ToString();
                    break;
            }
            return type;
        }

        /// <summary>
        /// 添加下发人脸设置
        /// </summary>
        private void AddFaceTask()
        {
            // Starts the face pass at dEmpList[0] and sets InedxFace to 1 so AddNextFace continues
            // from the second entry; an unacknowledged card only raises ok, which moves the pass
            // on.
            if (dEmpList.Count > 0)
            {
                var hs = dEmpList[0];
                InedxFace = 1;
                if (finishCardNo.ContainsKey(DataHandble.ToString(hs["byCardNo"], "")))
                {
                    AddFace(hs);
                }
                else
                {
                    ok = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// 添加单个人脸设置
        /// </summary>
        private void AddNextFace()
        {
            // The previous face session is closed before moving on.
            if (-1 != m_lSetFaceCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
            }

            // Once the list is exhausted nothing happens and ok stays down, so SendFaceTask counts
            // idle turns until it ends the job.
            if (InedxFace < dEmpList.Count)
            {
                var hs = dEmpList[InedxFace];
                InedxFace++;
                if (finishCardNo.ContainsKey(DataHandble.ToString(hs["byCardNo"], "")))
                {
                    AddFace(hs);
                }
                else
                {
                    ok = true;
                }
            }
        }

        /// <summary>
        /// 设置人脸
        /// </summary>
        private void AddFace(Hashtable hs)
        {
            // indexCount rises before any check, so skipped entries still advance face progress.
            indexCount++;
            string str = "";

            if (-1 != m_lSetFaceCfgHandle)
            {
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
            }

            //获取人脸数据
            string cardNo = DataHandble.ToString(hs["byCardNo"], "");
            string path = DataHandble.ToString(hs["photoPath"], "");
            // Every early exit raises ok so SendFaceTask moves to the next employee; a missing
            // card number or empty photo path stops here before any session opens.
            if (cardNo == "")
            {
                MessageHandble.SendMessage("下载人脸-卡号不存在");
                ok = true;
                return;
            }

            if (path == "")
            {
                str = "下载人脸-卡号：" + cardNo + ",照片路径不能为空";
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                ok = true;
                return;
            }

            CHCNetSDK.NET_DVR_FACE_PARAM_COND struFaceCommand = new CHCNetSDK.NET_DVR_FACE_PARAM_COND();
            struFaceCommand.dwSize = (uint)Marshal.SizeOf(struFaceCommand);
            struFaceCommand.dwFaceNum = 1;       //Number of face pictures obtained in one time, 1 by default
            struFaceCommand.byFaceID = 1;
            struFaceCommand.byEnableCardReader = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
            struFaceCommand.byEnableCardReader[0] = 1;  // Get the data of the first card reader, and 0xff for all the card reader
            struFaceCommand.byCardNo = new byte[32];

            byte[] byCardNo = System.Text.Encoding.UTF8.GetBytes(cardNo);
            // The card number must fit in 32 UTF-8 bytes; a longer one is rejected, and a shorter
            // one leaves the rest of byCardNo zero.
            for (var i = 0; i < byCardNo.Length; i++)
            {
                if (i >= struFaceCommand.byCardNo.Length)
                {
                    str = "下载人脸-卡号：" + cardNo + "过长,不符合人脸机对照片尺寸大小及质量的要求";
                    MessageHandble.SendMessage(str);
                    this.log.SetLog(str);
                    ok = true;
                    return;
                }

                struFaceCommand.byCardNo[i] = byCardNo[i];
            }


            int dwSize = Marshal.SizeOf(struFaceCommand);
            IntPtr ptrStruCond = Marshal.AllocHGlobal(dwSize);
            Marshal.StructureToPtr(struFaceCommand, ptrStruCond, false);

            // The card number is held in a GCHandle and passed as user data so the callback can
            // name the card.
            IntPtr pUserData = GCHandle.ToIntPtr(GCHandle.Alloc(cardNo));
            g_fSetFaceParamCallback = new CHCNetSDK.RemoteConfigCallback(ProcessSetFaceParamCallback);

            // Opens a NET_DVR_SET_FACE_PARAM_CFG session whose replies go to
            // ProcessSetFaceParamCallback.
            m_lSetFaceCfgHandle = CHCNetSDK.NET_DVR_StartRemoteConfig(m_lUserID, CHCNetSDK.NET_DVR_SET_FACE_PARAM_CFG, ptrStruCond, dwSize, g_fSetFaceParamCallback, pUserData);
            if (-1 == m_lSetFaceCfgHandle)
            {
                str = "下载人脸-卡号：" + cardNo + "打开人脸机远程配置失败...";
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                ok = true;
                return;
            }
            Marshal.FreeHGlobal(ptrStruCond);

            // The photo checks run after the session is open, so each failure below stops that
            // session before raising ok.
            if (!File.Exists(path))
            {
                str = "下载人脸-卡号：" + cardNo + ",人脸照片不存在";
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
                ok = true;
                return;
            }


            byte[] fileBytes = File.ReadAllBytes(path);
            if (fileBytes.Length == 0)
            {
                str = "下载人脸-卡号：" + cardNo + ",人脸照片的大小为0";
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
                ok = true;
                return;
            }


            // Photos larger than 204800 bytes are rejected; for example, a 210000-byte file fails
            // and a 150000-byte file is sent.
            if (200 * 1024 < fileBytes.Length)
            {
                str = "下载人脸-卡号：" + cardNo + ",人脸照片的大小不能超过200kb";
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                if (CHCNetSDK.NET_DVR_StopRemoteConfig(m_lSetFaceCfgHandle))
                {
                    m_lSetFaceCfgHandle = -1;
                }
                ok = true;
                return;
            }
            //Set the face parameter
            CHCNetSDK.NET_DVR_FACE_PARAM_CFG struFaceCfg = new CHCNetSDK.NET_DVR_FACE_PARAM_CFG();

            struFaceCfg.dwSize = (uint)Marshal.SizeOf(struFaceCfg);
            struFaceCfg.byFaceID = 1;
            struFaceCfg.byFaceDataType = 1;
            struFaceCfg.byEnableCardReader = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
            struFaceCfg.byEnableCardReader[0] = 1;   //Issue face parameter to the first card reader
            // The face record reuses the 32-byte card number buffer built for the condition.
            struFaceCfg.byCardNo = struFaceCommand.byCardNo;

            struFaceCfg.dwFaceLen = (uint)fileBytes.Length;
            int iDwFaceLen = (int)struFaceCfg.dwFaceLen;
            // The photo bytes go into unmanaged memory referenced by pFaceBuffer, and the struct
            // itself is then marshaled into a second block.
            struFaceCfg.pFaceBuffer = Marshal.AllocHGlobal(iDwFaceLen);

            Marshal.Copy(fileBytes, 0, struFaceCfg.pFaceBuffer, iDwFaceLen);
            uint dwFaceCfgSize = (uint)Marshal.SizeOf(struFaceCfg);
            var ptrFaceCfgInfo = Marshal.AllocHGlobal((Int32)dwFaceCfgSize);

            Marshal.StructureToPtr(struFaceCfg, ptrFaceCfgInfo, false);

            // After a successful send nothing is set here, because ok comes later from the
            // callback's success or failure status; a rejected send raises ok at once.
            if (!CHCNetSDK.NET_DVR_SendRemoteConfig(m_lSetFaceCfgHandle, (uint)CHCNetSDK.LONG_CFG_SEND_DATA_TYPE_ENUM.ENUM_ACS_INTELLIGENT_IDENTITY_DATA, ptrFaceCfgInfo, dwFaceCfgSize))
            {
                str = "下载人脸-卡号：" + cardNo + ",人脸信息写入失败 设备错误码：" + CHCNetSDK.NET_DVR_GetLastError();
                MessageHandble.SendMessage(str);
                this.log.SetLog(str);
                ok = true;
            }

            // Both unmanaged blocks are freed as soon as the send call returns.
            Marshal.FreeHGlobal(struFaceCfg.pFaceBuffer);
            Marshal.FreeHGlobal(ptrFaceCfgInfo);
        }
    }
}
