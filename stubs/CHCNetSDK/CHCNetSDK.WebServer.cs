// Stand-in for the CHCNetSDK members that 009_WebServer calls (VideoAP/VideoHC.cs: a Hikvision camera/NVR):
// init, login/logout, JPEG capture and the device clock (TIMECFG). It acts as the camera: a login opens a session
// per address, a capture writes a small JPEG file, and the clock is kept per session.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace CHCNet
{
    public partial class CHCNetSDK
    {
        public const int SERIALNO_LEN = 48;
        public const int NET_DVR_GET_TIMECFG = 118;
        public const int NET_DVR_SET_TIMECFG = 119;

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = SERIALNO_LEN)]
            public byte[] sSerialNumber;
            public byte byAlarmInPortNum;
            public byte byAlarmOutPortNum;
            public byte byDiskNum;
            public byte byDVRType;
            public byte byChanNum;
            public byte byStartChan;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME
        {
            public uint dwYear;
            public uint dwMonth;
            public uint dwDay;
            public uint dwHour;
            public uint dwMinute;
            public uint dwSecond;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_JPEGPARA
        {
            public ushort wPicSize;
            public ushort wPicQuality;
        }

        /// <summary>Camera sessions: login id → (address, clock offset from this host's clock).</summary>
        public static readonly ConcurrentDictionary<int, TimeSpan> CameraClock = new ConcurrentDictionary<int, TimeSpan>();
        /// <summary>Login id → "ip:port" of the camera.</summary>
        public static readonly ConcurrentDictionary<int, string> CameraLogins = new ConcurrentDictionary<int, string>();
        private static int lastLogin;

        /// <summary>The smallest valid JPEG (1x1 grey), what the stand-in camera captures.</summary>
        public static readonly byte[] SnapJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");

        public static bool NET_DVR_Init()
        {
            return true;
        }

        /// <summary>
        /// Any user name and password are accepted as long as the address and user name are not
        /// empty, and no device is contacted. Each login gets the next id counting from 1 and
        /// reports one channel starting at 1, where a real device checks the password and reports
        /// its own serial number and channel counts.
        /// </summary>
        public static int NET_DVR_Login_V30(string sDVRIP, ushort wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            if (string.IsNullOrEmpty(sDVRIP) || string.IsNullOrEmpty(sUserName))
            {
                HCNetDevice.LastError = 1; // NET_DVR_PASSWORD_ERROR
                return -1;
            }
            int id = Interlocked.Increment(ref lastLogin);
            CameraLogins[id] = sDVRIP + ":" + wDVRPort;
            CameraClock[id] = TimeSpan.Zero;
            lpDeviceInfo.sSerialNumber = new byte[SERIALNO_LEN];
            lpDeviceInfo.byChanNum = 1;
            lpDeviceInfo.byStartChan = 1;
            return id;
        }

        public static bool NET_DVR_Logout(int iUserID)
        {
            string s;
            TimeSpan t;
            CameraClock.TryRemove(iUserID, out t);
            if (CameraLogins.TryRemove(iUserID, out s)) return true;
            HCNetDevice.LastError = 47; // NET_DVR_USERNOTEXIST
            return false;
        }

        /// <summary>
        /// The channel and the JPEG size and quality settings are ignored: every capture writes the
        /// same fixed SnapJpeg bytes to the file.
        /// </summary>
        public static bool NET_DVR_CaptureJPEGPicture(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, string sPicFileName)
        {
            if (!CameraLogins.ContainsKey(lUserID) || string.IsNullOrEmpty(sPicFileName))
            {
                HCNetDevice.LastError = 47;
                return false;
            }
            try
            {
                File.WriteAllBytes(sPicFileName, SnapJpeg);
                return true;
            }
            catch (Exception)
            {
                HCNetDevice.LastError = 34; // NET_DVR_CREATEFILE_ERROR
                return false;
            }
        }

        /// <summary>
        /// Only the time configuration is served, computed as the host clock plus the offset last
        /// set for this login. Any other command fails with NET_DVR_PARAMETER_ERROR, unlike the
        /// SDK, which serves many configuration commands.
        /// </summary>
        public static bool NET_DVR_GetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpOutBuffer, uint dwOutBufferSize, ref uint lpBytesReturned)
        {
            TimeSpan offset;
            if (dwCommand != NET_DVR_GET_TIMECFG || !CameraClock.TryGetValue(lUserID, out offset))
            {
                HCNetDevice.LastError = 17; // NET_DVR_PARAMETER_ERROR
                return false;
            }
            DateTime now = DateTime.Now + offset;
            NET_DVR_TIME t = new NET_DVR_TIME
            {
                dwYear = (uint)now.Year, dwMonth = (uint)now.Month, dwDay = (uint)now.Day,
                dwHour = (uint)now.Hour, dwMinute = (uint)now.Minute, dwSecond = (uint)now.Second
            };
            Marshal.StructureToPtr(t, lpOutBuffer, false);
            lpBytesReturned = (uint)Marshal.SizeOf(typeof(NET_DVR_TIME));
            return true;
        }

        public static bool NET_DVR_SetDVRConfig(int lUserID, uint dwCommand, int lChannel, IntPtr lpInBuffer, uint dwInBufferSize)
        {
            if (dwCommand != NET_DVR_SET_TIMECFG || !CameraClock.ContainsKey(lUserID))
            {
                HCNetDevice.LastError = 17;
                return false;
            }
            NET_DVR_TIME t = (NET_DVR_TIME)Marshal.PtrToStructure(lpInBuffer, typeof(NET_DVR_TIME));
            DateTime set = new DateTime((int)t.dwYear, (int)t.dwMonth, (int)t.dwDay, (int)t.dwHour, (int)t.dwMinute, (int)t.dwSecond);
            CameraClock[lUserID] = set - DateTime.Now;
            return true;
        }

        public static string NET_DVR_GetErrorMsg(ref int pErrorNo)
        {
            switch (pErrorNo)
            {
                case 0: return "NET_DVR_NOERROR";
                case 1: return "NET_DVR_PASSWORD_ERROR";
                case 17: return "NET_DVR_PARAMETER_ERROR";
                case 34: return "NET_DVR_CREATEFILE_ERROR";
                case 47: return "NET_DVR_USERNOTEXIST";
                default: return "NET_DVR_ERROR " + pErrorNo;
            }
        }
    }
}
