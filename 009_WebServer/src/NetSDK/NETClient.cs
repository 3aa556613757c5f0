// Stand-in for the rest of Dahua's old NetSDK C# wrapper (NETClient over the native dhnetsdk/dhplay, absent here);
// netsdkstruct.cs beside it is the first-commit fragment of the same wrapper, so these members live beside it
// (its OPERATION_INFO is what NETClient.LastOperationInfo returns). Only what VideoAPDahuaSnap/ClassVideoDahuaSnap.cs
// calls. It acts as the camera: a login opens a session, a snapshot is handed to the snap callback as a small JPEG,
// the device clock is kept per session; the play/convert (dhplay) calls report "not supported".
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace NetSDK
{
    /// <summary>
    /// Provides camera SDK calls in process: callback delegates, marshalling structs and the static
    /// NETClient. NETInit and NETSetSnapRevCallBack store callbacks. NETLogin hands out increasing
    /// login ids and keeps each in Sessions with that session's clock offset, which
    /// NETSetupDeviceTime sets and NETQueryDeviceTime applies. NETSnapPicture copies a fixed JPEG
    /// into unmanaged memory, passes it to the snap callback synchronously and frees it once the
    /// callback returns. Failing calls return false or 0 and record a code and message in
    /// LastOperationInfo. The live-video and player calls all fail this way, except the two buffer
    /// queries, which return 0.
    /// </summary>
    public delegate void fDisConnect(int lLoginID, StringBuilder pchDVRIP, int nDVRPort, IntPtr dwUser);
    /// <summary>
    /// Receives a snapshot, where pBuf points at RevLen bytes of image data. NETSnapPicture frees
    /// that buffer as soon as the callback returns, so a receiver must copy the bytes before
    /// returning.
    /// </summary>
    public delegate void fSnapRev(int lLoginID, IntPtr pBuf, uint RevLen, uint EncodeType, uint CmdSerial, uint dwUser);
    public delegate void fRealDataCallBack(int lRealHandle, uint dwDataType, IntPtr pBuffer, uint dwBufSize, IntPtr dwUser);
    public delegate void AVIConvertCallback(int nPort, int lMediaChangeType, IntPtr pUserData, ref bool pbIfContinue, ref string sNewFileName);

    /// <summary>网络设备型号</summary>
    public enum NETDEV_DEVICE_TYPE
    {
        /// <summary>
        /// Members after UNKNOWN take consecutive values 1 to 14 in declaration order, so inserting
        /// or reordering members renumbers all later ones.
        /// </summary>
        NETDEV_TYPE_UNKNOWN = 0,
        NETDEV_MPEG4_SH,
        NETDEV_MPEG4_ST,
        NETDEV_TYPE_MPEG1_2,
        NETDEV_TYPE_MPEG1_8,
        NETDEV_TYPE_MPEG4_8,
        NETDEV_TYPE_MPEG4_16,
        NETDEV_MPEG4_SX2,
        NETDEV_MPEG4_ST_2,
        NETDEV_TYPE_NVS_B,
        NETDEV_TYPE_MACE,
        NETDEV_TYPE_MACE_RT,
        NETDEV_TYPE_SS_NVMS,
        NETDEV_TYPE_NVS,
        NETDEV_TYPE_DDNS_SERVER,
    }

    /// <summary>版本信息</summary>
    public struct NET_VERSION_INFO
    {
        public uint dwSoftwareVersion;
        public uint dwSoftwareBuildDate;
        public uint dwDspSoftwareVersion;
        public uint dwDspSoftwareBuildDate;
        public uint dwPanelVersion;
        public uint dwPanelSoftwareBuildDate;
        public uint dwHardwareVersion;
        public uint dwHardwareDate;
        public uint dwWebVersion;
        public uint dwWebBuildDate;
    }

    /// <summary>DSP能力描述</summary>
    public struct NET_DSP_ENCODECAP
    {
        public uint dwVideoStandardMask;
        public uint dwImageSizeMask;
        public uint dwEncodeModeMask;
        public uint dwStreamCap;
        /// <summary>
        /// ByValArray with SizeConst lays the array out inline as exactly 8 uint values in the
        /// marshalled struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public uint[] dwImageSizeMask_Assi;
        public uint dwMaxEncodePower;
        public ushort wMaxSupportChannel;
        public ushort wChannelMaxSetSync;
    }

    /// <summary>以太网配置</summary>
    public struct NET_ETHERNET
    {
        /// <summary>
        /// Each address field is a fixed 16-byte inline block in the marshalled layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sDevIPAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sDevIPMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sGatewayIP;
        public uint dwNetInterface;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] byMACAddr;
    }

    /// <summary>远程主机配置</summary>
    public struct NET_REMOTE_HOST
    {
        public byte byEnable;
        public byte byAssistant;
        public ushort wHostPort;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sHostIPAddr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] sHostUser;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] sHostPassword;
    }

    /// <summary>设备信息</summary>
    public struct NET_DEVICEINFO
    {
        /// <summary>
        /// Fixed 48-byte serial-number block. NETLogin fills it with zeros.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public byte[] sSerialNumber;
        public byte byAlarmInPortNum;
        public byte byAlarmOutPortNum;
        public byte byDiskNum;
        public byte byDVRType;
        public byte byChanNum;
    }

    /// <summary>抓图参数</summary>
    public struct SNAP_PARAMS
    {
        public uint Channel;
        public uint Quality;
        public uint ImageSize;
        public uint mode;
        public uint InterSnap;
        /// <summary>
        /// Of these fields only CmdSerial is read here. NETSnapPicture passes it through to the
        /// snap callback so the caller can match a picture to its request.
        /// </summary>
        public uint CmdSerial;
    }

    public static class NETClient
    {
        /// <summary>Camera sessions: login id → clock offset from this host's clock.</summary>
        public static readonly ConcurrentDictionary<int, TimeSpan> Sessions = new ConcurrentDictionary<int, TimeSpan>();
        /// <summary>The smallest valid JPEG (1x1 grey), what the stand-in camera snaps.</summary>
        public static readonly byte[] SnapJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=");
        /// <summary>
        /// Last login id issued. It is incremented atomically, so concurrent logins get distinct
        /// ids starting at 1 and 0 stays free to mean failure.
        /// </summary>
        private static int lastLogin;
        /// <summary>
        /// Set by NETSetSnapRevCallBack. When it is null, NETSnapPicture fails with code 5.
        /// </summary>
        private static fSnapRev snapRev;
        private static fDisConnect disConnect;

        /// <summary>
        /// Static and shared by all callers and threads, so it holds whichever call failed last.
        /// Successful calls do not reset it.
        /// </summary>
        public static OPERATION_INFO LastOperationInfo = new OPERATION_INFO { errCode = "0", errMessage = "" };

        /// <summary>
        /// Records the error and returns false, so boolean methods can write return Fail(...) as
        /// one expression.
        /// </summary>
        private static bool Fail(string code, string msg)
        {
            LastOperationInfo = new OPERATION_INFO { errCode = code, errMessage = msg };
            return false;
        }

        /// <summary>
        /// Always succeeds. Only the disconnect callback is stored.
        /// </summary>
        public static bool NETInit(fDisConnect cbDisConnect, IntPtr dwUser)
        {
            disConnect = cbDisConnect;
            return true;
        }

        public static void NETSetSnapRevCallBack(fSnapRev OnSnapRevMessage, uint dwUser)
        {
            snapRev = OnSnapRevMessage;
        }

        /// <summary>
        /// Device info is filled before validation so the out parameter is set on both paths. It
        /// reports one channel and a zeroed serial.
        /// </summary>
        public static int NETLogin(string pchDVRIP, ushort wDVRPort, string pchUserName, string pchPassword, out NET_DEVICEINFO lpDeviceInfo, out int error)
        {
            lpDeviceInfo = new NET_DEVICEINFO { sSerialNumber = new byte[48], byChanNum = 1 };
            // Only an empty address or user name fails. The port and password are not examined.
            if (string.IsNullOrEmpty(pchDVRIP) || string.IsNullOrEmpty(pchUserName))
            {
                error = 1;
                Fail("1", "password error");
                // On failure the login id is 0, error is 1 and LastOperationInfo holds code 1.
                return 0;
            }
            error = 0;
            int id = Interlocked.Increment(ref lastLogin);
            // A new session starts with a zero offset, so the device clock reads as this host's
            // clock until it is set.
            Sessions[id] = TimeSpan.Zero;
            return id;
        }

        public static bool NETLogout(int lLoginID)
        {
            TimeSpan t;
            // TryRemove fails for an unknown or already logged-out id. The || then records code 4
            // and yields false.
            return Sessions.TryRemove(lLoginID, out t) || Fail("4", "invalid login id");
        }

        public static bool NETSetupDeviceTime(int lLoginID, DateTime pDeviceTime)
        {
            if (!Sessions.ContainsKey(lLoginID)) return Fail("4", "invalid login id");
            // Stores the difference from local time rather than the time itself. For example,
            // setting 10:05 while the host reads 10:00 stores +5 minutes, so a query at 10:30
            // returns 10:35.
            Sessions[lLoginID] = pDeviceTime - DateTime.Now;
            return true;
        }

        public static bool NETQueryDeviceTime(int lLoginID, ref DateTime pDeviceTime, int waittime)
        {
            TimeSpan offset;
            // An unknown id fails with code 4 and leaves pDeviceTime unchanged.
            if (!Sessions.TryGetValue(lLoginID, out offset)) return Fail("4", "invalid login id");
            pDeviceTime = DateTime.Now + offset;
            return true;
        }

        /// <summary>Snaps one picture: the camera hands the JPEG to the snap callback (on this thread).</summary>
        public static bool NETSnapPicture(int lLoginID, SNAP_PARAMS par)
        {
            // The checks run in order: an unknown session gives code 4 before a missing callback
            // can give code 5.
            if (!Sessions.ContainsKey(lLoginID)) return Fail("4", "invalid login id");
            // Read into a local once so a concurrent NETSetSnapRevCallBack cannot swap the
            // callback between the null check and the call.
            fSnapRev cb = snapRev;
            if (cb == null) return Fail("5", "no snap callback");
            // The callback takes a native pointer, so the JPEG is copied into unmanaged memory
            // that lives only for the duration of the call.
            IntPtr p = Marshal.AllocHGlobal(SnapJpeg.Length);
            try
            {
                Marshal.Copy(SnapJpeg, 0, p, SnapJpeg.Length);
                // Runs synchronously on the caller's thread with the fixed encode type 10, the
                // request's CmdSerial and a dwUser of 0.
                cb(lLoginID, p, (uint)SnapJpeg.Length, 10, par.CmdSerial, 0);
            }
            finally
            {
                // The memory is freed even if the callback throws, and the exception still
                // propagates to the caller.
                Marshal.FreeHGlobal(p);
            }
            return true;
        }

        // Live video and AVI conversion (dhplay): the stand-in camera has no stream.
        public static int NETRealPlay(int lLoginID, int nChannelID, IntPtr hWnd) { Fail("7", "no stream"); return 0; }
        public static bool NETSetRealDataCallBack(int lRealHandle, fRealDataCallBack cbRealData, IntPtr dwUser) { return Fail("7", "no stream"); }
        public static bool NETStartSaveRealData(int lRealHandle, string pchFileName) { return Fail("7", "no stream"); }
        public static bool NETStopSaveRealData(int lRealHandle) { return Fail("7", "no stream"); }
        public static bool NETStopRealPlay(int lRealHandle) { return Fail("7", "no stream"); }
        public static bool PLAYSetStreamOpenMode(int nPort, uint nMode) { return Fail("7", "no player"); }
        public static bool PLAYOpenStream(int nPort, IntPtr pFileHeadBuf, uint nSize, uint nBufPoolSize) { return Fail("7", "no player"); }
        public static bool PLAYPlay(int nPort, IntPtr hWnd) { return Fail("7", "no player"); }
        public static bool PLAYStartAVIConvert(int nPort, string sFileName, AVIConvertCallback cb, IntPtr pUserData) { return Fail("7", "no player"); }
        public static bool PLAYStopAVIConvert(int nPort) { return Fail("7", "no player"); }
        public static bool PLAYStop(int nPort) { return Fail("7", "no player"); }
        public static bool PLAYCloseStream(int nPort) { return Fail("7", "no player"); }
        public static bool PLAYInputData(int nPort, byte[] pBuf, uint nSize) { return Fail("7", "no player"); }
        /// <summary>
        /// The buffer queries return 0 without recording an error, unlike the other player calls.
        /// </summary>
        public static int PLAYGetBufferValue(int nPort, uint nBufType) { return 0; }
        public static int PLAYGetSourceBufferRemain(int nPort) { return 0; }
    }
}
