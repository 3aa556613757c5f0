// Stand-in for zkemkeeper (ZKTeco Standalone SDK, a Windows COM object speaking to the terminal on TCP 4370), with the
// members that 009's ZK drivers call (APZKFace, APZKFaceFP, APZKFP). It acts as the terminals: one is "on the network"
// at each address in the environment variable ZK_DEVICES (comma-separated; unset: 127.0.0.1), and ZKDevices.Add(ip) puts
// one more; Connect_Net to an address not there fails as a missing device does (error -307 is a connect failure in the
// SDK: here -1). Users, cards, templates and face photos sent are kept per terminal for read-back, and each one received
// is appended as a line to the file named by ZKTECO_LOG, or else Log/ZKTeco.txt beside the app (its base directory).
using System;
using System.Collections.Concurrent;
using System.IO;

namespace zkemkeeper
{
    /// <summary>One user on a stand-in terminal.</summary>
    public class ZKUser
    {
        public string EnrollNumber;
        public string Name;
        public string Password;
        public int Privilege;
        public bool Enabled;
        public string CardNumber;
        public int VerifyStyle;
        /// <summary>Fingerprint templates by finger index.</summary>
        public readonly ConcurrentDictionary<int, string> Templates = new ConcurrentDictionary<int, string>();
        /// <summary>Face photo bytes (SendUserFacePhoto).</summary>
        public byte[] FacePhoto;
    }

    /// <summary>One stand-in terminal.</summary>
    public class ZKDevice
    {
        public string IP;
        public int CommPassword;
        public readonly ConcurrentDictionary<string, ZKUser> Users = new ConcurrentDictionary<string, ZKUser>();
    }

    /// <summary>The terminals on the (pretend) network, by address.</summary>
    public static class ZKDevices
    {
        public static readonly ConcurrentDictionary<string, ZKDevice> ByIP = new ConcurrentDictionary<string, ZKDevice>();

        static ZKDevices()
        {
            foreach (string ip in (Environment.GetEnvironmentVariable("ZK_DEVICES") ?? "127.0.0.1").Split(','))
                if (ip.Trim() != "") Add(ip.Trim());
        }

        /// <summary>Appends what a terminal received to the log file (ZKTECO_LOG, else Log/ZKTeco.txt).</summary>
        public static void Log(ZKDevice d, string what)
        {
            string path = Environment.GetEnvironmentVariable("ZKTECO_LOG");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(path);
                path = Path.Combine(path, "ZKTeco.txt");
            }
            lock (ByIP) File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + d.IP + " " + what + Environment.NewLine);
        }

        public static ZKDevice Add(string ip, int commPassword = 0)
        {
            return ByIP.GetOrAdd(ip, k => new ZKDevice { IP = k, CommPassword = commPassword });
        }

        public static void Remove(string ip)
        {
            ZKDevice d;
            ByIP.TryRemove(ip, out d);
        }
    }

    public delegate void _IZKEMEvents_OnAttTransactionExEventHandler(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod,
        int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode);

    public class CZKEMClass
    {
        /// <summary>Real-time verification records, raised by the terminal once RegEvent asked for them.</summary>
        public event _IZKEMEvents_OnAttTransactionExEventHandler OnAttTransactionEx;
        private int eventMask;

        public bool RegEvent(int dwMachineNumber, int EventMask)
        {
            if (!Connected()) return false;
            eventMask = EventMask;
            return true;
        }

        /// <summary>The terminal side: a person verified at the device (card, face, fingerprint).</summary>
        public void RaiseAttTransaction(string enrollNumber, int verifyMethod, DateTime time)
        {
            if ((eventMask & 1) != 0 && OnAttTransactionEx != null)
                OnAttTransactionEx(enrollNumber, 0, 0, verifyMethod, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, 0);
        }

        private ZKDevice device;
        private int commPassword;
        private int lastError;
        private string pendingCard = "";

        private bool Fail(int code)
        {
            lastError = code;
            return false;
        }

        private bool Connected()
        {
            if (device != null && ZKDevices.ByIP.ContainsKey(device.IP)) return true;
            device = null;
            return Fail(-1);
        }

        public bool SetCommPassword(int CommKey)
        {
            commPassword = CommKey;
            return true;
        }

        public bool Connect_Net(string IPAdd, int Portl)
        {
            ZKDevice d;
            if (Portl != 4370 || IPAdd == null || !ZKDevices.ByIP.TryGetValue(IPAdd, out d)) return Fail(-1);
            if (d.CommPassword != 0 && d.CommPassword != commPassword) return Fail(-14);
            if (device != d) ZKDevices.Log(d, "Connect");
            device = d;
            lastError = 0;
            return true;
        }

        public void Disconnect()
        {
            device = null;
        }

        public void GetLastError(ref int dwErrorCode)
        {
            dwErrorCode = lastError;
        }

        public bool GetDeviceIP(int dwMachineNumber, ref string IPAddr)
        {
            if (!Connected()) return false;
            IPAddr = device.IP;
            return true;
        }

        public bool SetStrCardNumber(string ACardNumber)
        {
            pendingCard = ACardNumber ?? "";
            return true;
        }

        public bool SSR_SetUserInfo(int dwMachineNumber, string dwEnrollNumber, string Name, string Password, int Privilege, bool Enabled)
        {
            if (!Connected()) return false;
            if (string.IsNullOrEmpty(dwEnrollNumber)) return Fail(-4);
            ZKUser u = device.Users.GetOrAdd(dwEnrollNumber, k => new ZKUser { EnrollNumber = k });
            u.Name = Name;
            u.Password = Password;
            u.Privilege = Privilege;
            u.Enabled = Enabled;
            u.CardNumber = pendingCard;
            pendingCard = "";
            ZKDevices.Log(device, "SetUserInfo " + dwEnrollNumber + " name=" + Name + " card=" + u.CardNumber);
            return true;
        }

        public bool SetUserInfoEx(int dwMachineNumber, int dwEnrollNumber, int VerifyStyle, ref byte Reserved)
        {
            if (!Connected()) return false;
            ZKUser u;
            if (!device.Users.TryGetValue(dwEnrollNumber.ToString(), out u)) return Fail(-4);
            u.VerifyStyle = VerifyStyle;
            return true;
        }

        /// <summary>BackupNumber 12 deletes the user with all data; 11 deletes all fingerprints; 0-9 one finger.</summary>
        public bool SSR_DeleteEnrollData(int dwMachineNumber, string dwEnrollNumber, int dwBackupNumber)
        {
            if (!Connected()) return false;
            ZKUser u;
            if (!device.Users.TryGetValue(dwEnrollNumber ?? "", out u)) return Fail(0); // no such data: SDK returns false, code 0
            ZKDevices.Log(device, "DeleteEnrollData " + dwEnrollNumber + " backup=" + dwBackupNumber);
            if (dwBackupNumber == 12) device.Users.TryRemove(dwEnrollNumber, out u);
            else if (dwBackupNumber == 11) u.Templates.Clear();
            else { string t; u.Templates.TryRemove(dwBackupNumber, out t); }
            return true;
        }

        public bool SetUserTmpExStr(int dwMachineNumber, string dwEnrollNumber, int dwFingerIndex, int Flag, string TmpData)
        {
            if (!Connected()) return false;
            ZKUser u;
            if (!device.Users.TryGetValue(dwEnrollNumber ?? "", out u) || string.IsNullOrEmpty(TmpData)) return Fail(-4);
            u.Templates[dwFingerIndex] = TmpData;
            ZKDevices.Log(device, "SetUserTmp " + dwEnrollNumber + " finger=" + dwFingerIndex);
            return true;
        }

        /// <summary>Sends a face photo file whose name is verify_biophoto_9_&lt;enroll number&gt;.jpg.</summary>
        public bool SendUserFacePhoto(int dwMachineNumber, string AllFileName)
        {
            if (!Connected()) return false;
            if (string.IsNullOrEmpty(AllFileName) || !File.Exists(AllFileName)) return Fail(-1);
            string name = Path.GetFileNameWithoutExtension(AllFileName);
            string id = name.StartsWith("verify_biophoto_9_") ? name.Substring("verify_biophoto_9_".Length) : name;
            ZKUser u;
            if (!device.Users.TryGetValue(id, out u)) return Fail(-4);
            u.FacePhoto = File.ReadAllBytes(AllFileName);
            ZKDevices.Log(device, "FacePhoto " + id + " bytes=" + u.FacePhoto.Length);
            return true;
        }
    }
}
