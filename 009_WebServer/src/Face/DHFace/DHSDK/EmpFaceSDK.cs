/*
 * Keeps logins to face devices that register themselves with this process through the NetSDK
 * listener, and pushes people, cards and face photos to them. Init sets up the SDK with a
 * disconnect callback, starts a background login thread and begins listening. ServiceCallBack
 * queues each registering device, DeviceLogin dequeues it and logs in, and the handle is stored in
 * two dictionaries keyed by serial and by handle. DisConnectCallBack removes both entries, so
 * GetDeviceOnline, AddCard and DeleteCard act only on devices currently logged in. queueLock
 * guards the queue and deviceLock guards the dictionaries.
 */
using NetSDKCS;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace WebServer.Face.DHFace.DHSDK
{
    /// <summary>
    /// Connection details for one self-registering device; ID holds the serial the device reported
    /// and is the key used throughout DHFaceSDK.
    /// </summary>
    public class DEVICE_INFO
    {
        public string ID { get; set; }

        public string UserName { get; set; }
        public string Password { get; set; }

        public string IP { get; set; }
        public ushort Port { get; set; }

        public IntPtr LoginID { get; set; }
        public int ChannelNumber { get; set; }
    }

    public class DHFaceSDK
    {
        /// <summary>
        /// Handle returned by ListenServer; zero means listening failed, which Init logs.
        /// </summary>
        static IntPtr m_ListenID = IntPtr.Zero;
        /// <summary>
        /// The callback delegates are held in static fields so the garbage collector does not
        /// reclaim them while native code still holds pointers to them.
        /// </summary>
        private static fServiceCallBack m_ServiceCallBack;
        /// <summary>
        /// Devices that have registered but are not yet logged in; written by ServiceCallBack on an
        /// SDK thread and drained by DeviceLogin.
        /// </summary>
        private static Queue<DEVICE_INFO> m_DeviceQueue = new Queue<DEVICE_INFO>();
        static object queueLock = new object();
        private static fDisConnectCallBack m_DisConnectCallBack;
        private static Thread m_LoginThread;
        /// <summary>
        /// Two maps kept in step under deviceLock: serial to login handle for lookups by callers,
        /// and handle to serial so a disconnect, which reports only the handle, can remove both
        /// entries.
        /// </summary>
        private static Dictionary<string, IntPtr> deviceListSerial = new Dictionary<string, IntPtr>();
        private static Dictionary<IntPtr, string> deviceListIntPtr = new Dictionary<IntPtr, string>();
        static object deviceLock = new object();
        
        public static void Init()
        {
            try
            {
                m_DisConnectCallBack = new fDisConnectCallBack(DisConnectCallBack);
                m_ServiceCallBack = new fServiceCallBack(ServiceCallBack);
                // NETClient.Init receives the disconnect callback here, and that callback is what
                // later clears devices from the online maps.
                NETClient.Init(m_DisConnectCallBack, IntPtr.Zero);

                // The login thread is a background thread, so its endless loop does not keep the
                // process alive on shutdown.
                ThreadStart threadStart = new ThreadStart(DeviceLogin);
                m_LoginThread = new Thread(threadStart);
                m_LoginThread.IsBackground = true;
                m_LoginThread.Start();

                // The listen address has a fixed default and is replaced by the whole text of
                // ip.txt in the application base directory when that file exists. The text is used
                // untrimmed, so a trailing newline becomes part of the address.
                string ip = "192.168.0.1";
                string path = AppDomain.CurrentDomain.BaseDirectory + "ip.txt";
                if (System.IO.File.Exists(path))
                {
                    ip = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ip.txt");
                }

                // Listens on port 9599 for devices that register actively; each registration
                // arrives in ServiceCallBack.
                m_ListenID = NETClient.ListenServer(ip, 9599, 1000, m_ServiceCallBack, IntPtr.Zero);

                if (IntPtr.Zero == m_ListenID)
                {
                    DHFaceSDKLog.SetLog(NETClient.GetLastError());
                }
            }
            catch (Exception ex)
            {
                DHFaceSDKLog.SetLog(ex.ToString());
            }

        }

        /// <summary>
        /// 收到设备主动注册的消息
        /// </summary>
        /// <param name="lHandle"></param>
        /// <param name="pIp"></param>
        /// <param name="wPort"></param>
        /// <param name="lCommand"></param>
        /// <param name="pParam"></param>
        /// <param name="dwParamLen"></param>
        /// <param name="dwUserData"></param>
        /// <returns></returns>
        private static int ServiceCallBack(IntPtr lHandle, IntPtr pIp, UInt16 wPort, int lCommand, IntPtr pParam, UInt32 dwParamLen, IntPtr dwUserData)
        {
            // Only calls carrying parameter data count as registrations; pParam is read as an ANSI
            // string holding the device serial.
            if (dwParamLen != 0)
            {
                string serial = Marshal.PtrToStringAnsi(pParam);

                DEVICE_INFO device_info = new DEVICE_INFO();
                device_info.ID = serial;
                device_info.IP = Marshal.PtrToStringAnsi(pIp);
                device_info.Port = wPort;
                // Every registering device is logged in with the same fixed credentials set here.
                device_info.UserName = "admin";
                device_info.Password = "admin123";

                lock (queueLock)
                {
                    // The login is queued, not done here, so the SDK callback returns at once and
                    // the blocking login runs on the login thread. A device that registers again
                    // is queued again.
                    m_DeviceQueue.Enqueue(device_info);
                }
            }

            return 0;
        }
        /// <summary>
        /// 设备断线通知回调
        /// </summary>
        /// <param name="lLoginID"></param>
        /// <param name="pchDVRIP"></param>
        /// <param name="nDVRPort"></param>
        /// <param name="dwUser"></param>
        private static void DisConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser)
        {
            // A handle not found in the map is ignored.
            lock (deviceLock)
            {
                if (deviceListIntPtr.ContainsKey(lLoginID))
                {
                    string serial = deviceListIntPtr[lLoginID];
                    deviceListSerial.Remove(serial);
                    deviceListIntPtr.Remove(lLoginID);
                }
            }
        }

        /// <summary>
        /// Runs forever on the background thread, taking one queued device per pass and trying to
        /// log in, with the serial passed as the SDK's extra login argument. A failed login is
        /// dropped and not retried until the device registers again.
        /// </summary>
        private static void DeviceLogin()
        {
            while (true)
            {
                bool hasNext = false;
                lock (queueLock)
                {
                    // The count check and the Dequeue take the lock separately; this holds
                    // together because this thread is the only one that dequeues.
                    if (m_DeviceQueue.Count > 0)
                    {
                        hasNext = true;
                    }
                }

                if (hasNext)
                {
                    DEVICE_INFO dEVICE_INFO = null;
                    lock (queueLock)
                    {
                        dEVICE_INFO = m_DeviceQueue.Dequeue();
                    }

                    if (dEVICE_INFO == null)
                    {
                        continue;
                    }

                    NET_DEVICEINFO_Ex netDeviceInfo = new NET_DEVICEINFO_Ex();

                    // The serial is copied into unmanaged ANSI memory for the login call.
                    IntPtr intPtr = Marshal.StringToHGlobalAnsi(dEVICE_INFO.ID);

                    IntPtr hnd = NETClient.LoginWithHighLevelSecurity(dEVICE_INFO.IP, dEVICE_INFO.Port, dEVICE_INFO.UserName, dEVICE_INFO.Password, EM_LOGIN_SPAC_CAP_TYPE.SERVER_CONN, intPtr, ref netDeviceInfo);

                    // A zero handle means the login failed; nothing is logged and the device stays
                    // offline.
                    if (hnd != IntPtr.Zero)
                    {
                        lock (deviceLock)
                        {
                            deviceListSerial[dEVICE_INFO.ID] = hnd;
                            deviceListIntPtr[hnd] = dEVICE_INFO.ID;
                        }
                    }
                }

                // The 10 ms sleep on every pass, including after a login, keeps the idle loop from
                // spinning.
                Thread.Sleep(10);
            }
        }


        /// <summary>
        /// Maps an SDK fail code to its name with a Chinese description; NOERROR gives an empty
        /// string, and codes not listed fall back to the UNKNOWN text.
        /// </summary>
        private static string GetFailCodeMsg(EM_FAILCODE em)
        {
            string result = "";
            switch (em)
            {
                case EM_FAILCODE.NOERROR: break;
                case EM_FAILCODE.UNKNOWN: result = "UNKNOWN(未知错误)"; break;
                case EM_FAILCODE.INVALID_PARAM: result = "INVALID_PARAM(参数错误)"; break;
                case EM_FAILCODE.INVALID_PASSWORD: result = "INVALID_PASSWORD(无效密码)"; break;
                case EM_FAILCODE.INVALID_FP: result = "INVALID_FP(无效指纹数据)"; break;
                case EM_FAILCODE.INVALID_FACE: result = "INVALID_FACE(无效人脸数据)"; break;
                case EM_FAILCODE.INVALID_CARD: result = "INVALID_CARD(无效卡数据)"; break;
                case EM_FAILCODE.INVALID_USER: result = "INVALID_USER(无效人数据)"; break;
                case EM_FAILCODE.FAILED_GET_SUBSERVICE: result = "FAILED_GET_SUBSERVICE(能力集子服务获取失败)"; break;
                case EM_FAILCODE.FAILED_GET_METHOD: result = "FAILED_GET_METHOD(获取组件的方法集失败)"; break;
                case EM_FAILCODE.FAILED_GET_SUBCAPS: result = "FAILED_GET_SUBCAPS(获取资源实体能力集失败)"; break;
                case EM_FAILCODE.ERROR_INSERT_LIMIT: result = "ERROR_INSERT_LIMIT(已达插入上限)"; break;
                case EM_FAILCODE.ERROR_MAX_INSERT_RATE: result = "ERROR_MAX_INSERT_RATE(已达最大插入速度)"; break;
                case EM_FAILCODE.FAILED_ERASE_FP: result = "FAILED_ERASE_FP(清除指纹数据失败)"; break;
                case EM_FAILCODE.FAILED_ERASE_FACE: result = "FAILED_ERASE_FACE(清除人脸数据失败)"; break;
                case EM_FAILCODE.FAILED_ERASE_CARD: result = "FAILED_ERASE_CARD(清除卡数据失败)"; break;
                case EM_FAILCODE.NO_RECORD: result = "NO_RECORD(没有记录)"; break;
                case EM_FAILCODE.NOMORE_RECORD: result = "NOMORE_RECORD(查找到最后，没有更多记录)"; break;
                case EM_FAILCODE.RECORD_ALREADY_EXISTS: result = "RECORD_ALREADY_EXISTS(下发卡或指纹时，数据重复)"; break;
                case EM_FAILCODE.MAX_FP_PERUSER: result = "MAX_FP_PERUSER(超过个人最大指纹记录数)"; break;
                case EM_FAILCODE.MAX_CARD_PERUSER: result = "MAX_CARD_PERUSER(超过个人最大卡片记录数)"; break;
                case EM_FAILCODE.EXCEED_MAX_PHOTOSIZE: result = "EXCEED_MAX_PHOTOSIZE(超出最大照片大小)"; break;
                case EM_FAILCODE.INVALID_USERID: result = "INVALID_USERID(用户ID无效(未找到客户))"; break;
                case EM_FAILCODE.EXTRACTFEATURE_FAIL: result = "EXTRACTFEATURE_FAIL(提取人脸特征失败)"; break;
                case EM_FAILCODE.PHOTO_EXIST: result = "PHOTO_EXIST(人脸照片已存在)"; break;
                case EM_FAILCODE.PHOTO_OVERFLOW: result = "PHOTO_OVERFLOW(超出最大人脸照片数)"; break;
                case EM_FAILCODE.INVALID_PHOTO_FORMAT: result = "INVALID_PHOTO_FORMAT(照片格式无效)"; break;
                case EM_FAILCODE.EXCEED_ADMINISTRATOR_LIMIT: result = "EXCEED_ADMINISTRATOR_LIMIT(超出管理员人数限制)"; break;
                default: result = "UNKNOWN(未知错误)"; break;
            }

            return result;
        }
        /// <summary>
        /// 设备是否登录上来了
        /// </summary>
        /// <param name="Serial"></param>
        /// <returns></returns>
        public static bool GetDeviceOnline(string Serial)
        {
            lock (deviceLock)
            {
                return deviceListSerial.ContainsKey(Serial);
            }
        }
        /// <summary>
        /// 添加卡人员
        /// </summary>
        /// <param name="Serial"></param>
        /// <param name="mDHCardFace"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public static bool AddCard(string Serial, MDHCardFace mDHCardFace, ref string retMsg)
        {
            IntPtr m_LoginIDByIP;
            lock (deviceLock)
            {
                if (!deviceListSerial.TryGetValue(Serial, out m_LoginIDByIP))
                {
                    retMsg = "设备不在线";
                    return false;
                }
            }

            // All unmanaged pointers start at zero so the finally block can free each one whether
            // or not it was allocated; FreeHGlobal does nothing for a zero pointer.
            IntPtr pFaceInfo = IntPtr.Zero;
            IntPtr pFacePhoto = IntPtr.Zero;
            IntPtr pFailCode = IntPtr.Zero;
            IntPtr pInparm = IntPtr.Zero;
            IntPtr pOutparm = IntPtr.Zero;
            try
            {

                NET_ACCESS_USER_INFO access_UserInfo = new NET_ACCESS_USER_INFO();
                NET_EM_FAILCODE[] OutfailCode = new NET_EM_FAILCODE[1];

                access_UserInfo.szUserID = mDHCardFace.UserID;
                access_UserInfo.szName = mDHCardFace.EmpName;
                access_UserInfo.szPsw = "";
                access_UserInfo.emAuthority = EM_ATTENDANCE_AUTHORITY.CUSTOMER;
                // The section and schedule counts are 1, so only the first slot of each array is
                // filled.
                access_UserInfo.nTimeSectionNum = 1;
                access_UserInfo.nTimeSectionNo = new int[32];
                access_UserInfo.nTimeSectionNo[0] = 255;
                access_UserInfo.nSpecialDaysScheduleNum = 1;
                access_UserInfo.nSpecialDaysSchedule = new int[128];
                access_UserInfo.nSpecialDaysSchedule[0] = 255;
                access_UserInfo.emUserType = EM_USER_TYPE.GENERAL;
                access_UserInfo.nUserTime = 0;
                access_UserInfo.bFirstEnter = false;
                access_UserInfo.nFirstEnterDoorsNum = 0;
                // Validity starts one hour before the current local time, so the user is already
                // valid when inserted, and ends at EndTime.
                access_UserInfo.stuValidStartTime = NET_TIME.FromDateTime(DateTime.Now.AddHours(-1));
                access_UserInfo.stuValidEndTime = NET_TIME.FromDateTime(mDHCardFace.EndTime);

                string[] s = new string[] { access_UserInfo.szUserID };

                // The removal result is overwritten by the next call and never checked, so a user
                // ID not yet on the device does not stop the insert.
                bool ret = NETClient.RemoveOperateAccessUserService(m_LoginIDByIP, s, out OutfailCode, 3000);

                NET_ACCESS_USER_INFO[] access_UserInfos = new NET_ACCESS_USER_INFO[] { access_UserInfo };

                ret = NETClient.InsertOperateAccessUserService(m_LoginIDByIP, access_UserInfos, out OutfailCode, 5000);

                if (!ret)
                {
                    // Each fail code overwrites retMsg, so it ends up describing the last entry.
                    for (int a = 0; a < OutfailCode.Length; ++a)
                    {
                        retMsg = GetFailCodeMsg(OutfailCode[a].emCode);
                    }
                    return false;
                }

                NET_ACCESS_CARD_INFO[] access_CardInfos = new NET_ACCESS_CARD_INFO[]
                {
                    new NET_ACCESS_CARD_INFO()
                    {
                        szUserID = access_UserInfo.szUserID
                    }
                };

                access_CardInfos[0].emType = EM_ACCESSCTLCARD_TYPE.GENERAL;
                access_CardInfos[0].szCardNo = mDHCardFace.CardNo;

                // A failed card insert counts as failure only when a card number was given; a user
                // without a card goes on to the face step.
                ret = NETClient.InsertOperateAccessCardService(m_LoginIDByIP, access_CardInfos, out OutfailCode, 5000);

                if (!ret && !string.IsNullOrEmpty(mDHCardFace.CardNo))
                {
                    for (int a = 0; a < OutfailCode.Length; ++a)
                    {
                        retMsg = GetFailCodeMsg(OutfailCode[a].emCode);
                    }
                    return false;
                }

                //下载人脸
                byte[] bytes = Convert.FromBase64String(mDHCardFace.EmpPhotoBase64);
                // Convert.FromBase64String throws on null or malformed input, which lands in the
                // catch. This check covers an empty photo string, which yields zero bytes and
                // returns false with retMsg untouched.
                if (bytes == null || bytes.Length == 0)
                {
                    return false;
                }

                NET_IN_ACCESS_FACE_SERVICE_INSERT inparm = new NET_IN_ACCESS_FACE_SERVICE_INSERT();
                inparm.dwSize = (uint)Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_INSERT));
                inparm.nFaceInfoNum = 1;
                inparm.pFaceInfo = IntPtr.Zero;
                // The face info struct and the photo bytes are copied into unmanaged memory; the
                // first photo pointer slot holds the photo buffer, and its input and output
                // lengths are both the photo size.
                inparm.pFaceInfo = pFaceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO)));

                NET_ACCESS_FACE_INFO faceInfo = new NET_ACCESS_FACE_INFO();
                faceInfo.szUserID = access_UserInfo.szUserID;
                faceInfo.nFacePhoto = 1;
                faceInfo.nInFacePhotoLen = new int[5];
                faceInfo.nOutFacePhotoLen = new int[5];
                faceInfo.nInFacePhotoLen[0] = faceInfo.nOutFacePhotoLen[0] = bytes.Length;
                faceInfo.pFacePhoto = new IntPtr[5];
                faceInfo.pFacePhoto[0] = pFacePhoto = Marshal.AllocHGlobal(faceInfo.nInFacePhotoLen[0]);
                Marshal.Copy(bytes, 0, faceInfo.pFacePhoto[0], faceInfo.nInFacePhotoLen[0]);

                Marshal.StructureToPtr(faceInfo, inparm.pFaceInfo, true);

                NET_OUT_ACCESS_FACE_SERVICE_INSERT outparm = new NET_OUT_ACCESS_FACE_SERVICE_INSERT();
                outparm.dwSize = (uint)Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT));
                outparm.nMaxRetNum = 1;

                outparm.pFailCode = IntPtr.Zero;
                // A zeroed fail code is written into the output buffer first, so a NOERROR there
                // after a failed call means the device gave no per-face code, and the SDK's last
                // error is reported instead.
                outparm.pFailCode = pFailCode = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_EM_FAILCODE)));
                Marshal.StructureToPtr(new NET_EM_FAILCODE(), outparm.pFailCode, true);

                pInparm = IntPtr.Zero;
                pInparm = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_IN_ACCESS_FACE_SERVICE_INSERT)));
                Marshal.StructureToPtr(inparm, pInparm, true);

                pOutparm = IntPtr.Zero;
                pOutparm = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT)));
                Marshal.StructureToPtr(outparm, pOutparm, true);

                // The SDK writes through pOutparm, so the output struct is copied back before its
                // fail code pointer is read.
                ret = NETClient.OperateAccessFaceService(m_LoginIDByIP, EM_NET_ACCESS_CTL_FACE_SERVICE.INSERT, pInparm, pOutparm, 5000);

                outparm = (NET_OUT_ACCESS_FACE_SERVICE_INSERT)Marshal.PtrToStructure(pOutparm, typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT));

                if (!ret)
                {
                    NET_EM_FAILCODE failcode = (NET_EM_FAILCODE)Marshal.PtrToStructure(outparm.pFailCode, typeof(NET_EM_FAILCODE));
                    if (failcode.emCode == EM_FAILCODE.NOERROR)
                    {
                        retMsg = "NOERROR:" + NETClient.GetLastError();
                    }
                    else
                    {
                        retMsg = GetFailCodeMsg(failcode.emCode);
                    }
                 
                    return false;
                }

                // True only when the user, the card if any, and the face insert all succeeded.
                return true;
            }
            catch (Exception ex)
            {
                DownloadFaceLog.SetLog(ex.ToString());
                return false;
            }
            finally
            {
                // Runs on every path, including early returns and exceptions.
                Marshal.FreeHGlobal(pFaceInfo);
                Marshal.FreeHGlobal(pFacePhoto);
                Marshal.FreeHGlobal(pFailCode);
                Marshal.FreeHGlobal(pInparm);
                Marshal.FreeHGlobal(pOutparm);
            }
        }

        /// <summary>
        /// 删除卡人员
        /// </summary>
        /// <param name="strUserID"></param>
        /// <returns></returns>
        public static bool DeleteCard(string Serial, string strUserID, ref string retMsg)
        {
            IntPtr m_LoginIDByIP;
            lock (deviceLock)
            {
                if (!deviceListSerial.TryGetValue(Serial, out m_LoginIDByIP))
                {
                    retMsg = "设备不在线";
                    return false;
                }
            }
            try
            {
                // The array is replaced by the SDK's out parameter, and its fail codes are not
                // read.
                NET_EM_FAILCODE[] OutfailCode = new NET_EM_FAILCODE[1];

                string[] s = new string[] { strUserID };

                return NETClient.RemoveOperateAccessUserService(m_LoginIDByIP, s, out OutfailCode, 3000);
            }
            catch (Exception ex)
            {
                DownloadFaceLog.SetLog(ex.ToString());
                return false;
            }
        }
    }
}
