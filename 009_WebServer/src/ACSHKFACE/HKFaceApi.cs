/*
 * Manages face access-control devices through CHCNetSDK: it starts or shuts down the SDK, logs
 * devices in and out, and hands person lists to EmpOperation on a background task. The devices
 * map, keyed by serial, holds each login handle, and a negative value means the last login failed.
 * OpenDevice starts the SDK on first use, while SetbInitSDK(false) logs out every handle and
 * clears the map. BatchAddEmpInfo and GetDeviceState only accept serials whose login succeeded.
 * Text and progress go out through MessageHandble, whose delegates SetCallback sets.
 */
using ACSHKFACE.SDKHandle;
using CHCNet;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ACSHKFACE
{
    /// <summary>
    /// 海康人脸门禁机接口（HkApi 用）：初始化 SDK、登录设备、批量下发人员（卡与人脸，003 SDKHandle.EmpOperation）、设备状态
    /// </summary>
    public static class HKFaceApi
    {
        /// <summary>
        /// Set only by SetbInitSDK. It stays false after a failed NET_DVR_Init, so the next
        /// OpenDevice tries again.
        /// </summary>
        private static bool bInitSDK;
        /// <summary>
        /// 设备序列号 → 登录ID（-1 未登录）
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> devices = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// 设置回调：消息文本、下载进度(序列号, 百分比)
        /// </summary>
        public static void SetCallback(Func<string, string> onMessage, Func<string, string, string> onCmdStatus)
        {
            // The wrappers tolerate null callbacks, and their return values are discarded.
            MessageHandble.OnMessage = s => onMessage?.Invoke(s);
            MessageHandble.OnCmdStatus = (serial, progress) => onCmdStatus?.Invoke(serial, progress);
        }

        /// <summary>
        /// 初始化（true）或释放 SDK
        /// </summary>
        public static void SetbInitSDK(bool init)
        {
            if (init && !bInitSDK)
            {
                bInitSDK = CHCNetSDK.NET_DVR_Init();
                if (!bInitSDK) MessageHandble.SendMessage("NET_DVR_Init error!");
            }
            else if (!init)
            {
                foreach (var kv in devices)
                    if (kv.Value >= 0) CHCNetSDK.NET_DVR_Logout(kv.Value);
                devices.Clear();
                bInitSDK = false;
            }
        }

        /// <summary>
        /// 登录设备；DeviceEnable 非 0 表示设备停用，只登出
        /// </summary>
        public static void OpenDevice(string serial, string DeviceIP, string UserName, string Password, string Port, int DeviceEnable = 0)
        {
            int old;
            // Any earlier login for the serial is logged out first. Reopening therefore replaces
            // the handle, and a disabled device ends with no entry.
            if (devices.TryRemove(serial, out old) && old >= 0)
                CHCNetSDK.NET_DVR_Logout(old);
            if (DeviceEnable != 0) return;
            if (!bInitSDK) SetbInitSDK(true);
            ushort port;
            // A blank or non-numeric port falls back to 8000.
            if (!ushort.TryParse(Port, out port)) port = 8000;
            CHCNetSDK.NET_DVR_DEVICEINFO_V30 info = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            int userID = CHCNetSDK.NET_DVR_Login_V30(DeviceIP, port, UserName, Password, ref info);
            // The handle is stored even when it is negative. GetDeviceState then reports 0, and
            // BatchAddEmpInfo refuses the serial until a later login succeeds.
            devices[serial] = userID;
            if (userID < 0)
                MessageHandble.SendMessage(serial + " 登录失败 " + DeviceIP + ":" + port + " error " + CHCNetSDK.NET_DVR_GetLastError());
            else
                MessageHandble.SendMessage(serial + " 登录成功 " + DeviceIP + ":" + port);
        }

        /// <summary>
        /// 批量下发人员（卡号与人脸照片）到设备，进度经 SetCallback 的回调返回
        /// </summary>
        public static void BatchAddEmpInfo(string serial, List<Hashtable> empList)
        {
            int userID;
            if (!devices.TryGetValue(serial, out userID) || userID < 0)
            {
                MessageHandble.SendMessage(serial + " 未登录，人员下载取消");
                return;
            }
            EmpOperation op = new EmpOperation(userID, serial);
            // The download runs off the caller's thread, so this method returns at once. Any error
            // is reported only as a message.
            Task.Run(() =>
            {
                try { op.BatchAddEmpInfo(empList, serial); }
                catch (Exception ex) { MessageHandble.SendMessage(serial + " 人员下载失败:" + ex.Message); }
            });
        }

        /// <summary>
        /// 设备状态：1 已登录，0 未登录
        /// </summary>
        public static int GetDeviceState(string serial)
        {
            int userID;
            return devices.TryGetValue(serial, out userID) && userID >= 0 ? 1 : 0;
        }
    }
}
