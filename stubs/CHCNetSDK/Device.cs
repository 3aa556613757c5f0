// Stand-in for the Hikvision face terminal behind CHCNetSDK (see CHCNetSDK.cs): it keeps what it receives
// (cards, faces, the employee numbers of ISAPI UserInfo/Delete) and answers through the remote-config callbacks:
// a card gives PROCESSING (status, then the card number at offset 4) and, after the count given at the start,
// SUCCESS; a face gives DATA (NET_DVR_FACE_PARAM_STATUS, reader status 1, or 7 when the card is unknown), then SUCCESS.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CHCNet
{
    /// <summary>
    /// 人脸机替身: 收到的卡、人脸、删除的工号
    /// </summary>
    public static class HCNetDevice
    {
        /// <summary>
        /// 卡号 → 卡信息
        /// </summary>
        public static readonly ConcurrentDictionary<string, CHCNetSDK.NET_DVR_CARD_CFG_V50> Cards = new ConcurrentDictionary<string, CHCNetSDK.NET_DVR_CARD_CFG_V50>();

        /// <summary>
        /// 卡号 → 人脸照片
        /// </summary>
        public static readonly ConcurrentDictionary<string, byte[]> Faces = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// ISAPI UserInfo/Delete 收到的工号
        /// </summary>
        public static readonly ConcurrentQueue<string> DeletedEmployeeNos = new ConcurrentQueue<string>();

        internal static uint LastError;

        private const uint NET_DVR_PARAMETER_ERROR = 17;
        private const uint NET_DVR_NOSUPPORT = 23;
        private const uint NET_DVR_USERNOTEXIST = 47;

        private class RemoteConfig
        {
            public int Command;
            public uint CardNum;
            public uint Received;
            public CHCNetSDK.RemoteConfigCallback Callback;
            public IntPtr UserData;
        }

        private static readonly ConcurrentDictionary<int, RemoteConfig> configs = new ConcurrentDictionary<int, RemoteConfig>();
        private static int nextHandle = -1;
        private static readonly BlockingCollection<Action> callbacks = new BlockingCollection<Action>();

        static HCNetDevice()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in callbacks.GetConsumingEnumerable())
                {
                    try { action(); } catch { }
                }
            });
            thread.IsBackground = true;
            thread.Name = "HCNetSDK callback";
            thread.Start();
        }

        /// <summary>
        /// Only card sessions (NET_DVR_SET_CARD_CFG_V50) and face sessions
        /// (NET_DVR_SET_FACE_PARAM_CFG) are opened; any other command fails with NET_DVR_NOSUPPORT,
        /// whereas the SDK offers many more remote-config commands. The user id is only checked for
        /// being negative, not matched against a login.
        /// </summary>
        internal static int StartRemoteConfig(int lUserID, int dwCommand, IntPtr lpInBuffer, int dwInBufferLen, CHCNetSDK.RemoteConfigCallback cbStateCallback, IntPtr pUserData)
        {
            if (lUserID < 0)
            {
                LastError = NET_DVR_USERNOTEXIST;
                return -1;
            }
            var rc = new RemoteConfig { Command = dwCommand, Callback = cbStateCallback, UserData = pUserData };
            if (dwCommand == CHCNetSDK.NET_DVR_SET_CARD_CFG_V50)
            {
                rc.CardNum = ((CHCNetSDK.NET_DVR_CARD_CFG_COND)Marshal.PtrToStructure(lpInBuffer, typeof(CHCNetSDK.NET_DVR_CARD_CFG_COND))).dwCardNum;
            }
            else if (dwCommand != CHCNetSDK.NET_DVR_SET_FACE_PARAM_CFG)
            {
                LastError = NET_DVR_NOSUPPORT;
                return -1;
            }
            int handle = Interlocked.Increment(ref nextHandle);
            configs[handle] = rc;
            return handle;
        }

        internal static bool SendRemoteConfig(int lHandle, uint dwDataType, IntPtr pSendBuf, uint dwBufSize)
        {
            RemoteConfig rc;
            if (!configs.TryGetValue(lHandle, out rc))
            {
                LastError = NET_DVR_PARAMETER_ERROR;
                return false;
            }
            if (rc.Command == CHCNetSDK.NET_DVR_SET_CARD_CFG_V50 && dwDataType == (uint)CHCNetSDK.LONG_CFG_SEND_DATA_TYPE_ENUM.ENUM_ACS_SEND_DATA)
            {
                var card = (CHCNetSDK.NET_DVR_CARD_CFG_V50)Marshal.PtrToStructure(pSendBuf, typeof(CHCNetSDK.NET_DVR_CARD_CFG_V50));
                Cards[CardNo(card.byCardNo)] = card;
                rc.Received++;
                byte[] processing = new byte[4 + CHCNetSDK.ACS_CARD_NO_LEN];
                BitConverter.GetBytes((uint)CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_PROCESSING).CopyTo(processing, 0);
                Array.Copy(card.byCardNo, 0, processing, 4, CHCNetSDK.ACS_CARD_NO_LEN);
                Post(lHandle, rc, CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_STATUS, processing);
                if (rc.Received == rc.CardNum)
                {
                    Post(lHandle, rc, CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_STATUS, Status(CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_SUCCESS));
                }
                return true;
            }
            if (rc.Command == CHCNetSDK.NET_DVR_SET_FACE_PARAM_CFG && dwDataType == (uint)CHCNetSDK.LONG_CFG_SEND_DATA_TYPE_ENUM.ENUM_ACS_INTELLIGENT_IDENTITY_DATA)
            {
                var face = (CHCNetSDK.NET_DVR_FACE_PARAM_CFG)Marshal.PtrToStructure(pSendBuf, typeof(CHCNetSDK.NET_DVR_FACE_PARAM_CFG));
                string cardNo = CardNo(face.byCardNo);
                byte[] photo = new byte[face.dwFaceLen];
                Marshal.Copy(face.pFaceBuffer, photo, 0, photo.Length);
                byte recv = Cards.ContainsKey(cardNo) ? (byte)1 : (byte)7;
                if (recv == 1)
                {
                    Faces[cardNo] = photo;
                }
                var status = new CHCNetSDK.NET_DVR_FACE_PARAM_STATUS();
                status.dwSize = (uint)Marshal.SizeOf(typeof(CHCNetSDK.NET_DVR_FACE_PARAM_STATUS));
                status.byCardNo = face.byCardNo;
                status.byCardReaderRecvStatus = new byte[CHCNetSDK.MAX_CARD_READER_NUM_512];
                status.byCardReaderRecvStatus[0] = recv;
                byte[] data = new byte[status.dwSize];
                IntPtr p = Marshal.AllocHGlobal(data.Length);
                Marshal.StructureToPtr(status, p, false);
                Marshal.Copy(p, data, 0, data.Length);
                Marshal.FreeHGlobal(p);
                Post(lHandle, rc, CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_DATA, data);
                Post(lHandle, rc, CHCNetSDK.NET_SDK_CALLBACK_TYPE.NET_SDK_CALLBACK_TYPE_STATUS, Status(CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL.NET_SDK_CALLBACK_STATUS_SUCCESS));
                return true;
            }
            LastError = NET_DVR_PARAMETER_ERROR;
            return false;
        }

        internal static bool StopRemoteConfig(int lHandle)
        {
            RemoteConfig rc;
            if (!configs.TryRemove(lHandle, out rc))
            {
                LastError = NET_DVR_PARAMETER_ERROR;
                return false;
            }
            return true;
        }

        /// <summary>
        /// ISAPI 透传: 只支持 PUT /ISAPI/AccessControl/UserInfo/Delete?format=json
        /// </summary>
        internal static bool STDXMLConfig(int lUserID, IntPtr lpInputParam, IntPtr lpOutputParam)
        {
            if (lUserID < 0)
            {
                LastError = NET_DVR_USERNOTEXIST;
                return false;
            }
            var input = (CHCNetSDK.NET_DVR_XML_CONFIG_INPUT)Marshal.PtrToStructure(lpInputParam, typeof(CHCNetSDK.NET_DVR_XML_CONFIG_INPUT));
            string url = Marshal.PtrToStringAnsi(input.lpRequestUrl, (int)input.dwRequestUrlLen);
            // The SDK passes any ISAPI request through to the device. Here only the
            // UserInfo/Delete request is served and anything else fails with NET_DVR_NOSUPPORT.
            // The employee numbers are picked from the body with a regular expression, not read by
            // a JSON parser.
            if (!url.StartsWith("PUT /ISAPI/AccessControl/UserInfo/Delete"))
            {
                LastError = NET_DVR_NOSUPPORT;
                return false;
            }
            string body = input.lpInBuffer == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(input.lpInBuffer, (int)input.dwInBufferSize);
            foreach (Match m in Regex.Matches(body, "\"employeeNo\"\\s*:\\s*\"([^\"]*)\""))
            {
                string no = m.Groups[1].Value;
                DeletedEmployeeNos.Enqueue(no);
                foreach (var card in Cards)
                {
                    if (card.Value.dwEmployeeNo.ToString() == no)
                    {
                        CHCNetSDK.NET_DVR_CARD_CFG_V50 removed;
                        byte[] photo;
                        Cards.TryRemove(card.Key, out removed);
                        Faces.TryRemove(card.Key, out photo);
                    }
                }
            }
            var output = (CHCNetSDK.NET_DVR_XML_CONFIG_OUTPUT)Marshal.PtrToStructure(lpOutputParam, typeof(CHCNetSDK.NET_DVR_XML_CONFIG_OUTPUT));
            // The answer is always this fixed OK status, even when no employee number matched a
            // stored card.
            byte[] answer = Encoding.ASCII.GetBytes("{\"statusCode\":1,\"statusString\":\"OK\",\"subStatusCode\":\"ok\"}\0");
            if (output.lpStatusBuffer != IntPtr.Zero)
            {
                Marshal.Copy(answer, 0, output.lpStatusBuffer, Math.Min(answer.Length, (int)output.dwStatusSize));
            }
            return true;
        }

        private static string CardNo(byte[] byCardNo)
        {
            return Encoding.UTF8.GetString(byCardNo).TrimEnd('\0');
        }

        private static byte[] Status(CHCNetSDK.NET_SDK_CALLBACK_STATUS_NORMAL status)
        {
            byte[] data = new byte[8];
            BitConverter.GetBytes((uint)status).CopyTo(data, 0);
            return data;
        }

        /// <summary>
        /// 回调在 SDK 线程上按顺序执行; 已停止的句柄不再回调
        /// </summary>
        private static void Post(int handle, RemoteConfig rc, CHCNetSDK.NET_SDK_CALLBACK_TYPE type, byte[] data)
        {
            callbacks.Add(() =>
            {
                if (!configs.ContainsKey(handle))
                {
                    return;
                }
                IntPtr p = Marshal.AllocHGlobal(data.Length);
                try
                {
                    Marshal.Copy(data, 0, p, data.Length);
                    rc.Callback((uint)type, p, (uint)data.Length, rc.UserData);
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            });
        }
    }
}
