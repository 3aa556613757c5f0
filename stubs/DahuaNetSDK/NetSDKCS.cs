// Stand-in for Dahua's NetSDKCS wrapper (NETClient over the native dhnetsdk), with the members that
// 009_WebServer/src/Face/DHFace/DHSDK/EmpFaceSDK.cs calls. It acts as the face terminals that register
// with the listen server: DahuaDevice.Register(serial, ip, port) makes a terminal call the service callback; what the
// driver then inserts or removes (users, cards, faces) is kept in DahuaDevice per login, so a run can read it back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace NetSDKCS
{
    /// <summary>
    /// Keeps per-serial terminal state in static dictionaries that DahuaDevice and NETClient share.
    /// Init and ListenServer only store their callbacks, and until ListenServer has run, Register
    /// returns false and calls nothing. Register's pParam holds the serial as an ANSI string that
    /// is freed once the callback returns. LoginWithHighLevelSecurity reads a serial from pCapParam
    /// and binds a new handle to the single DahuaTerminal kept for that serial. Listen and login
    /// handles come from one counter starting at 0x1000, so the first is 0x1001. Disconnect drops
    /// every login of a serial but keeps its users, cards and faces.
    /// </summary>
    public delegate void fDisConnectCallBack(IntPtr lLoginID, IntPtr pchDVRIP, int nDVRPort, IntPtr dwUser);

    public delegate int fServiceCallBack(IntPtr lHandle, IntPtr pIp, ushort wPort, int lCommand, IntPtr pParam, uint dwParamLen, IntPtr dwUserData);

    public enum EM_LOGIN_SPAC_CAP_TYPE
    {
        TCP = 0,
        ANY = 1,
        SERVER_CONN = 2,
        MULTICAST = 3,
        UDP = 4,
    }

    public enum EM_ATTENDANCE_AUTHORITY
    {
        UNKNOWN = -1,
        CUSTOMER = 0,
        ADMINISTRATORS = 1,
    }

    public enum EM_USER_TYPE
    {
        UNKNOWN = -1,
        GENERAL = 0,
        BLACKLIST = 1,
        GUEST = 2,
        PATROL = 3,
        VIP = 4,
        DISABLE = 5,
    }

    public enum EM_ACCESSCTLCARD_TYPE
    {
        UNKNOWN = -1,
        GENERAL = 0,
        VIP = 1,
        GUEST = 2,
        PATROL = 3,
        BLACKLIST = 4,
        CORCE = 5,
        POLLING = 6,
        MOTHERCARD = 0xff,
    }

    public enum EM_NET_ACCESS_CTL_FACE_SERVICE
    {
        INSERT = 0,
        GET = 1,
        UPDATE = 2,
        REMOVE = 3,
        CLEAR = 4,
    }

    public enum EM_FAILCODE
    {
        NOERROR = 0,
        UNKNOWN = 1,
        INVALID_PARAM = 2,
        INVALID_PASSWORD = 3,
        INVALID_FP = 4,
        INVALID_FACE = 5,
        INVALID_CARD = 6,
        INVALID_USER = 7,
        FAILED_GET_SUBSERVICE = 8,
        FAILED_GET_METHOD = 9,
        FAILED_GET_SUBCAPS = 10,
        ERROR_INSERT_LIMIT = 11,
        ERROR_MAX_INSERT_RATE = 12,
        FAILED_ERASE_FP = 13,
        FAILED_ERASE_FACE = 14,
        FAILED_ERASE_CARD = 15,
        NO_RECORD = 16,
        NOMORE_RECORD = 17,
        RECORD_ALREADY_EXISTS = 18,
        MAX_FP_PERUSER = 19,
        MAX_CARD_PERUSER = 20,
        EXCEED_MAX_PHOTOSIZE = 21,
        INVALID_USERID = 22,
        EXTRACTFEATURE_FAIL = 23,
        PHOTO_EXIST = 24,
        PHOTO_OVERFLOW = 25,
        INVALID_PHOTO_FORMAT = 26,
        EXCEED_ADMINISTRATOR_LIMIT = 27,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_TIME
    {
        public uint dwYear;
        public uint dwMonth;
        public uint dwDay;
        public uint dwHour;
        public uint dwMinute;
        public uint dwSecond;

        public static NET_TIME FromDateTime(DateTime dateTime)
        {
            return new NET_TIME
            {
                dwYear = (uint)dateTime.Year, dwMonth = (uint)dateTime.Month, dwDay = (uint)dateTime.Day,
                dwHour = (uint)dateTime.Hour, dwMinute = (uint)dateTime.Minute, dwSecond = (uint)dateTime.Second
            };
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_DEVICEINFO_Ex
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 48)]
        public string sSerialNumber;
        public int nChanNum;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_EM_FAILCODE
    {
        public EM_FAILCODE emCode;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_USER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szUserID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szName;
        public EM_USER_TYPE emUserType;
        public int nUserTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPsw;
        public int nTimeSectionNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] nTimeSectionNo;
        public int nSpecialDaysScheduleNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public int[] nSpecialDaysSchedule;
        public NET_TIME stuValidStartTime;
        public NET_TIME stuValidEndTime;
        public bool bFirstEnter;
        public int nFirstEnterDoorsNum;
        public EM_ATTENDANCE_AUTHORITY emAuthority;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_CARD_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szCardNo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szUserID;
        public EM_ACCESSCTLCARD_TYPE emType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct NET_ACCESS_FACE_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szUserID;
        public int nFacePhoto;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] nInFacePhotoLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] nOutFacePhotoLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public IntPtr[] pFacePhoto;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_IN_ACCESS_FACE_SERVICE_INSERT
    {
        public uint dwSize;
        public int nFaceInfoNum;
        public IntPtr pFaceInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NET_OUT_ACCESS_FACE_SERVICE_INSERT
    {
        public uint dwSize;
        public int nMaxRetNum;
        public IntPtr pFailCode;
    }

    /// <summary>What one Dahua terminal holds (the stand-in's memory), keyed by user id.</summary>
    public class DahuaTerminal
    {
        public string Serial;
        public string IP;
        public ushort Port;
        public readonly ConcurrentDictionary<string, NET_ACCESS_USER_INFO> Users = new ConcurrentDictionary<string, NET_ACCESS_USER_INFO>();
        public readonly ConcurrentDictionary<string, NET_ACCESS_CARD_INFO> Cards = new ConcurrentDictionary<string, NET_ACCESS_CARD_INFO>();
        public readonly ConcurrentDictionary<string, byte[]> Faces = new ConcurrentDictionary<string, byte[]>();
    }

    /// <summary>The stand-in terminals: a test registers one, the listen server's callback hands it to the driver.</summary>
    public static class DahuaDevice
    {
        internal static readonly ConcurrentDictionary<IntPtr, DahuaTerminal> Logins = new ConcurrentDictionary<IntPtr, DahuaTerminal>();
        internal static fServiceCallBack Service;
        internal static IntPtr ServiceUser;
        internal static fDisConnectCallBack DisConnect;
        internal static long lastHandle = 0x1000;

        /// <summary>Terminals by serial (filled when the driver logs in).</summary>
        public static readonly ConcurrentDictionary<string, DahuaTerminal> Terminals = new ConcurrentDictionary<string, DahuaTerminal>();

        /// <summary>A terminal registers with the listen server (auto-register), as the device does after power-on.</summary>
        public static bool Register(string serial, string ip, ushort port)
        {
            fServiceCallBack cb = Service;
            if (cb == null) return false;
            IntPtr pIp = Marshal.StringToHGlobalAnsi(ip);
            IntPtr pSerial = Marshal.StringToHGlobalAnsi(serial);
            try
            {
                cb(new IntPtr(1), pIp, port, 0, pSerial, (uint)serial.Length, ServiceUser);
            }
            finally
            {
                Marshal.FreeHGlobal(pIp);
                Marshal.FreeHGlobal(pSerial);
            }
            return true;
        }

        /// <summary>A terminal drops its connection: the disconnect callback fires.</summary>
        public static void Disconnect(string serial)
        {
            foreach (KeyValuePair<IntPtr, DahuaTerminal> kv in Logins)
            {
                if (kv.Value.Serial != serial) continue;
                DahuaTerminal t;
                Logins.TryRemove(kv.Key, out t);
                // The SDK passes its disconnect callback the device IP and the dwUser given to
                // Init. This stub passes IntPtr.Zero for both, so Init's dwUser is ignored.
                DisConnect?.Invoke(kv.Key, IntPtr.Zero, kv.Value.Port, IntPtr.Zero);
            }
        }
    }

    public static class NETClient
    {
        private static string lastError = "";

        public static bool Init(fDisConnectCallBack cbDisConnect, IntPtr dwUser)
        {
            DahuaDevice.DisConnect = cbDisConnect;
            return true;
        }

        public static IntPtr ListenServer(string ip, ushort port, int nTimeout, fServiceCallBack cbListen, IntPtr dwUserData)
        {
            DahuaDevice.Service = cbListen;
            DahuaDevice.ServiceUser = dwUserData;
            return new IntPtr(Interlocked.Increment(ref DahuaDevice.lastHandle));
        }

        public static string GetLastError()
        {
            return lastError;
        }

        public static IntPtr LoginWithHighLevelSecurity(string pchDVRIP, ushort wDVRPort, string pchUserName, string pchPassword, EM_LOGIN_SPAC_CAP_TYPE emSpecCap, IntPtr pCapParam, ref NET_DEVICEINFO_Ex deviceInfo)
        {
            string serial = pCapParam == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(pCapParam);
            // Any non-empty user name and password logs in, and no connection is made. The SDK's
            // login checks them on the device it connects to.
            if (string.IsNullOrEmpty(pchUserName) || string.IsNullOrEmpty(pchPassword))
            {
                lastError = "NET_LOGIN_ERROR_PASSWORD";
                return IntPtr.Zero;
            }
            DahuaTerminal t = DahuaDevice.Terminals.GetOrAdd(serial, s => new DahuaTerminal { Serial = s });
            t.IP = pchDVRIP;
            t.Port = wDVRPort;
            IntPtr h = new IntPtr(Interlocked.Increment(ref DahuaDevice.lastHandle));
            DahuaDevice.Logins[h] = t;
            deviceInfo.sSerialNumber = serial;
            deviceInfo.nChanNum = 1;
            return h;
        }

        private static DahuaTerminal Get(IntPtr lLoginID)
        {
            DahuaTerminal t;
            if (DahuaDevice.Logins.TryGetValue(lLoginID, out t)) return t;
            lastError = "NET_INVALID_HANDLE";
            return null;
        }

        public static bool InsertOperateAccessUserService(IntPtr lLoginID, NET_ACCESS_USER_INFO[] stuInfo, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            stuFailCode = new NET_EM_FAILCODE[stuInfo == null ? 0 : stuInfo.Length];
            DahuaTerminal t = Get(lLoginID);
            if (t == null || stuInfo == null) return false;
            bool ok = true;
            for (int i = 0; i < stuInfo.Length; i++)
            {
                if (string.IsNullOrEmpty(stuInfo[i].szUserID)) { stuFailCode[i].emCode = EM_FAILCODE.INVALID_USERID; ok = false; continue; }
                t.Users[stuInfo[i].szUserID] = stuInfo[i];
            }
            return ok;
        }

        public static bool RemoveOperateAccessUserService(IntPtr lLoginID, string[] userid, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            stuFailCode = new NET_EM_FAILCODE[userid == null ? 0 : userid.Length];
            DahuaTerminal t = Get(lLoginID);
            if (t == null || userid == null) return false;
            bool ok = true;
            for (int i = 0; i < userid.Length; i++)
            {
                NET_ACCESS_USER_INFO u;
                byte[] f;
                if (!t.Users.TryRemove(userid[i], out u)) { stuFailCode[i].emCode = EM_FAILCODE.INVALID_USERID; ok = false; }
                t.Faces.TryRemove(userid[i], out f);
                foreach (KeyValuePair<string, NET_ACCESS_CARD_INFO> c in t.Cards)
                {
                    NET_ACCESS_CARD_INFO x;
                    if (c.Value.szUserID == userid[i]) t.Cards.TryRemove(c.Key, out x);
                }
            }
            return ok;
        }

        public static bool InsertOperateAccessCardService(IntPtr lLoginID, NET_ACCESS_CARD_INFO[] stuInfo, out NET_EM_FAILCODE[] stuFailCode, int nWaitTime)
        {
            stuFailCode = new NET_EM_FAILCODE[stuInfo == null ? 0 : stuInfo.Length];
            DahuaTerminal t = Get(lLoginID);
            if (t == null || stuInfo == null) return false;
            bool ok = true;
            for (int i = 0; i < stuInfo.Length; i++)
            {
                if (!t.Users.ContainsKey(stuInfo[i].szUserID ?? "")) { stuFailCode[i].emCode = EM_FAILCODE.INVALID_USER; ok = false; continue; }
                if (string.IsNullOrEmpty(stuInfo[i].szCardNo)) { stuFailCode[i].emCode = EM_FAILCODE.INVALID_CARD; ok = false; continue; }
                t.Cards[stuInfo[i].szCardNo] = stuInfo[i];
            }
            return ok;
        }

        public static bool OperateAccessFaceService(IntPtr lLoginID, EM_NET_ACCESS_CTL_FACE_SERVICE emtype, IntPtr pstInParam, IntPtr pstOutParam, int nWaitTime)
        {
            DahuaTerminal t = Get(lLoginID);
            // Only INSERT is served, so GET, UPDATE, REMOVE and CLEAR return false, while the
            // SDK's function serves all five. nWaitTime is ignored here, as in every call of this
            // class.
            if (t == null || emtype != EM_NET_ACCESS_CTL_FACE_SERVICE.INSERT || pstInParam == IntPtr.Zero) return false;
            NET_IN_ACCESS_FACE_SERVICE_INSERT inp = (NET_IN_ACCESS_FACE_SERVICE_INSERT)Marshal.PtrToStructure(pstInParam, typeof(NET_IN_ACCESS_FACE_SERVICE_INSERT));
            NET_OUT_ACCESS_FACE_SERVICE_INSERT outp = (NET_OUT_ACCESS_FACE_SERVICE_INSERT)Marshal.PtrToStructure(pstOutParam, typeof(NET_OUT_ACCESS_FACE_SERVICE_INSERT));
            int size = Marshal.SizeOf(typeof(NET_ACCESS_FACE_INFO));
            bool ok = true;
            for (int i = 0; i < inp.nFaceInfoNum; i++)
            {
                NET_ACCESS_FACE_INFO f = (NET_ACCESS_FACE_INFO)Marshal.PtrToStructure(IntPtr.Add(inp.pFaceInfo, i * size), typeof(NET_ACCESS_FACE_INFO));
                EM_FAILCODE code = EM_FAILCODE.NOERROR;
                if (!t.Users.ContainsKey(f.szUserID ?? "")) code = EM_FAILCODE.INVALID_USERID;
                else if (f.nFacePhoto < 1 || f.pFacePhoto == null || f.nInFacePhotoLen[0] <= 0) code = EM_FAILCODE.INVALID_FACE;
                else
                {
                    byte[] photo = new byte[f.nInFacePhotoLen[0]];
                    Marshal.Copy(f.pFacePhoto[0], photo, 0, photo.Length);
                    if (photo.Length < 2 || photo[0] != 0xFF || photo[1] != 0xD8) code = EM_FAILCODE.INVALID_PHOTO_FORMAT;
                    else t.Faces[f.szUserID] = photo;
                }
                if (code != EM_FAILCODE.NOERROR)
                {
                    ok = false;
                    if (outp.pFailCode != IntPtr.Zero && i < outp.nMaxRetNum)
                        Marshal.StructureToPtr(new NET_EM_FAILCODE { emCode = code }, IntPtr.Add(outp.pFailCode, i * Marshal.SizeOf(typeof(NET_EM_FAILCODE))), true);
                }
            }
            return ok;
        }
    }
}
