/*
 * Implements IVideo on top of CHCNetSDK. The constructor initialises the SDK and hands the result
 * to HkApi. Login returns a numeric user ID as a string, and that ID is used for JPEG capture and
 * for reading or writing the device clock. Failed SDK calls store the SDK's last error code in
 * iLastErr, which GetLastError turns into the SDK's message text. The time methods share
 * m_struTimeCfg and copy it to an unmanaged buffer for each call, freeing the buffer afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using CHCNet;
using WebServer;
using WebServer.Face.HkFace;

namespace VideoAP
{
    class VideoHC: IVideo
    {
        private bool m_bInitSDK = false;
        /// <summary>
        /// Latest SDK error code. It is overwritten by each failed call and read by GetLastError.
        /// </summary>
        private uint iLastErr = 0;
        private bool isUse = false;
        private TAPVideo APVideo;
       

        public CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo;
        /// <summary>
        /// Shared by GetSysTime and SetSysTime, so fields that SetSysTime does not assign keep
        /// whatever the last successful read returned.
        /// </summary>
        public CHCNetSDK.NET_DVR_TIME m_struTimeCfg;
        public bool GetIsUse()
        {
            return isUse;
        }
        public void SetIsUse(bool IsUse)
        {
            isUse = IsUse;
        }
        public VideoHC(TAPVideo aPVideo)
        {
            // NET_DVR_Init runs for every instance, and its result is also passed on to HkApi.
            m_bInitSDK = CHCNetSDK.NET_DVR_Init();
            APVideo = aPVideo;
            HkApi.SetbInitSDK(m_bInitSDK);
        }
        public string login(string IP, int Port, string User, string Password)
        {
            int mUserID = 0;
            try
            {
                mUserID = CHCNetSDK.NET_DVR_Login_V30(IP, (ushort) Port, User, Password, ref DeviceInfo);
                // The SDK error is recorded for any ID of 0 or less. An exception leaves the ID at
                // 0, and the method returns "0".
                if (mUserID <= 0) iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                if (mUserID == 0) return mUserID.ToString();
            }
            catch
            {
            }
            return mUserID.ToString();
        }
        public void logout(string loginid)
        {
            // Only IDs above 0 reach the SDK. A failed logout just records the error code.
            int login = APExternal.ToInt(loginid, 0);
            if (login > 0)
            {
                if (!CHCNetSDK.NET_DVR_Logout(login))
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                }
                else
                {
                }
            }
        }
        public bool SnapPictureTemp(string loginID, ref string filename)
        {
            WebServerLog.SetLog("SnapPictureTemp:1");
            try
            {
                // Delegates the capture to SnapPicture. On failure it reads the SDK error again,
                // logs it in numbered steps and clears filename.
                bool ret = SnapPicture(loginID,ref filename);
                if (!ret)
                {
                    WebServerLog.SetLog("SnapPictureTemp:2");
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    WebServerLog.SetLog("SnapPictureTemp:3+iLastErr-" + iLastErr.ToString());
                    filename = "";
                    return ret;
                }
                return ret;
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("SnapPictureTemp:" + ex.ToString());
                return false;
            }
        }

        public bool SnapPicture(string loginID, ref string filename)
        {
            try
            {
                // Captures a JPEG from channel 1 straight to filename, with fixed quality and size
                // fields. Success marks the device online. Failure records the error and clears
                // filename, and any exception, such as one from parsing the ID, returns false.
                CHCNetSDK.NET_DVR_JPEGPARA jPEGPARA = new CHCNetSDK.NET_DVR_JPEGPARA();
                jPEGPARA.wPicQuality = 0;
                jPEGPARA.wPicSize = 0xff;
                if (!CHCNetSDK.NET_DVR_CaptureJPEGPicture(int.Parse(loginID), 1, ref jPEGPARA, filename))
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    filename = "";
                    WebServerLog.SetLog("SnapPictureTempSnapPicture:iLastErr-" + iLastErr.ToString());
                    return false;
                }
                APVideo.IsVOnline = true;
                
                return true;
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("SnapPictureTemp:" + ex.ToString());
                return false;
            }
        }

        //获取设备的系统时间
        public bool GetSysTime(string loginID, out DateTime time)
        {
            // Marshals m_struTimeCfg into a buffer of its exact size, lets NET_DVR_GetDVRConfig
            // fill it, and frees the buffer before returning.
            UInt32 dwReturn = 0;
            bool result = false;
            Int32 nSize = Marshal.SizeOf(m_struTimeCfg);
            IntPtr ptrTime = Marshal.AllocHGlobal(nSize);
            Marshal.StructureToPtr(m_struTimeCfg, ptrTime, false);
            //获取时间
            if (!CHCNetSDK.NET_DVR_GetDVRConfig(
                int.Parse(loginID), CHCNetSDK.NET_DVR_GET_TIMECFG, -1, ptrTime, (UInt32)nSize, ref dwReturn))
            {
                iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                // On failure the out value falls back to local now and the result stays false.
                time=DateTime.Now;
               
            }
            else
            {
                // The read values are stored back into the shared struct before the DateTime is
                // built from them.
                m_struTimeCfg = (CHCNetSDK.NET_DVR_TIME)Marshal.PtrToStructure(ptrTime, typeof(CHCNetSDK.NET_DVR_TIME));
                time = new DateTime((int)m_struTimeCfg.dwYear, (int)m_struTimeCfg.dwMonth, (int)m_struTimeCfg.dwDay,
                              (int)m_struTimeCfg.dwHour, (int)m_struTimeCfg.dwMinute, (int)m_struTimeCfg.dwSecond);
                result = true;
            }
            Marshal.FreeHGlobal(ptrTime);
            return result;
        }

        //设置设备的系统时间
        public bool SetSysTime(string loginID, DateTime time)
        {
            bool result = false;
            // Only the six date and time fields are assigned, so a time of 13:05:09 sets dwHour
            // 13, dwMinute 5 and dwSecond 9.
            m_struTimeCfg.dwYear = (uint)time.Year;
            m_struTimeCfg.dwMonth = (uint)time.Month;
            m_struTimeCfg.dwDay = (uint)time.Day;
            m_struTimeCfg.dwHour = (uint)time.Hour;
            m_struTimeCfg.dwMinute = (uint)time.Minute;
            m_struTimeCfg.dwSecond = (uint)time.Second;
            Int32 nSize = Marshal.SizeOf(m_struTimeCfg);
            IntPtr ptrTime = Marshal.AllocHGlobal(nSize);
            Marshal.StructureToPtr(m_struTimeCfg, ptrTime, false);

            //设置时间配置
            if (!CHCNetSDK.NET_DVR_SetDVRConfig(int.Parse(loginID), CHCNetSDK.NET_DVR_SET_TIMECFG, -1, ptrTime, (UInt32)nSize))
            {
                iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                result=false;
            }
            else
            {
                result = true;
             
            }
            // Reached on both the success and the failure branch, so the buffer is freed after
            // every SDK call.
            Marshal.FreeHGlobal(ptrTime);
            return result;
        }

        //获取错误信息
        public string GetLastError()
        {
            // Passes the stored code by ref to the SDK, which returns the matching message text.
            int err = (int)iLastErr;
            return CHCNetSDK.NET_DVR_GetErrorMsg(ref err);
        }
    }
}
