// Stand-in for CHCNetSDK, Hikvision's C# wrapper over the native HCNetSDK (absent here), with the members that
// 003_SDKHandle calls. It acts as the face terminal: what it receives goes to HCNetDevice (Device.cs), and the
// remote-config callbacks fire on one SDK thread, in order. Structures hold the called fields only (not the SDK layouts).
using System;
using System.Runtime.InteropServices;

namespace CHCNet
{
    public partial class CHCNetSDK
    {
        public const int ACS_CARD_NO_LEN = 32;
        public const int MAX_DOOR_NUM_256 = 256;
        public const int MAX_CARD_RIGHT_PLAN_NUM = 4;
        public const int NAME_LEN = 32;
        public const int MAX_CARD_READER_NUM_512 = 512;

        public const int NET_DVR_SET_CARD_CFG_V50 = 2179;
        public const int NET_DVR_SET_FACE_PARAM_CFG = 2508;

        public enum LONG_CFG_SEND_DATA_TYPE_ENUM
        {
            ENUM_ACS_SEND_DATA = 3,
            ENUM_ACS_INTELLIGENT_IDENTITY_DATA = 9
        }

        public enum NET_SDK_CALLBACK_STATUS_NORMAL
        {
            NET_SDK_CALLBACK_STATUS_SUCCESS = 1000,
            NET_SDK_CALLBACK_STATUS_PROCESSING = 1001,
            NET_SDK_CALLBACK_STATUS_FAILED = 1002,
            NET_SDK_CALLBACK_STATUS_EXCEPTION = 1003
        }

        public enum NET_SDK_CALLBACK_TYPE
        {
            NET_SDK_CALLBACK_TYPE_STATUS = 0,
            NET_SDK_CALLBACK_TYPE_PROGRESS = 1,
            NET_SDK_CALLBACK_TYPE_DATA = 2
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_TIME_EX
        {
            public ushort wYear;
            public byte byMonth;
            public byte byDay;
            public byte byHour;
            public byte byMinute;
            public byte bySecond;
            public byte byRes;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_VALID_PERIOD_CFG
        {
            public byte byEnable;
            public NET_DVR_TIME_EX struBeginTime;
            public NET_DVR_TIME_EX struEndTime;
        }

        /// <summary>
        /// Lacks fields the HCNetSDK structure of this name has, such as its group and
        /// card-password arrays, so Marshal.SizeOf gives a smaller size than the SDK's.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CARD_CFG_V50
        {
            public uint dwSize;
            public uint dwModifyParamType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            public byte byCardValid;
            public byte byCardType;
            public byte byLeaderCard;
            public byte byUserType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DOOR_NUM_256)]
            public byte[] byDoorRight;
            public NET_DVR_VALID_PERIOD_CFG struValid;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DOOR_NUM_256 * MAX_CARD_RIGHT_PLAN_NUM)]
            public ushort[] wCardRightPlan;
            public uint dwMaxSwipeTime;
            public uint dwSwipeTime;
            public ushort wRoomNumber;
            public short wFloorNumber;
            public uint dwEmployeeNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = NAME_LEN)]
            public byte[] byName;

            public void Init()
            {
                byCardNo = new byte[ACS_CARD_NO_LEN];
                byDoorRight = new byte[MAX_DOOR_NUM_256];
                wCardRightPlan = new ushort[MAX_DOOR_NUM_256 * MAX_CARD_RIGHT_PLAN_NUM];
                byName = new byte[NAME_LEN];
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_CARD_CFG_COND
        {
            public uint dwSize;
            public uint dwCardNum;
            public byte byCheckCardNo;
            public ushort wLocalControllerID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_XML_CONFIG_INPUT
        {
            public uint dwSize;
            public IntPtr lpRequestUrl;
            public uint dwRequestUrlLen;
            public IntPtr lpInBuffer;
            public uint dwInBufferSize;
            public uint dwRecvTimeOut;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_XML_CONFIG_OUTPUT
        {
            public uint dwSize;
            public IntPtr lpOutBuffer;
            public uint dwOutBufferSize;
            public IntPtr lpStatusBuffer;
            public uint dwStatusSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_COND
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byEnableCardReader;
            public uint dwFaceNum;
            public byte byFaceID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_CFG
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            public uint dwFaceLen;
            public IntPtr pFaceBuffer;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byEnableCardReader;
            public byte byFaceID;
            public byte byFaceDataType;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_FACE_PARAM_STATUS
        {
            public uint dwSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ACS_CARD_NO_LEN)]
            public byte[] byCardNo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CARD_READER_NUM_512)]
            public byte[] byCardReaderRecvStatus;
        }

        public delegate void RemoteConfigCallback(uint dwType, IntPtr lpBuffer, uint dwBufLen, IntPtr pUserData);

        public static int NET_DVR_StartRemoteConfig(int lUserID, int dwCommand, IntPtr lpInBuffer, int dwInBufferLen, RemoteConfigCallback cbStateCallback, IntPtr pUserData)
        {
            return HCNetDevice.StartRemoteConfig(lUserID, dwCommand, lpInBuffer, dwInBufferLen, cbStateCallback, pUserData);
        }

        public static bool NET_DVR_SendRemoteConfig(int lHandle, uint dwDataType, IntPtr pSendBuf, uint dwBufSize)
        {
            return HCNetDevice.SendRemoteConfig(lHandle, dwDataType, pSendBuf, dwBufSize);
        }

        public static bool NET_DVR_StopRemoteConfig(int lHandle)
        {
            return HCNetDevice.StopRemoteConfig(lHandle);
        }

        public static bool NET_DVR_STDXMLConfig(int lUserID, IntPtr lpInputParam, IntPtr lpOutputParam)
        {
            return HCNetDevice.STDXMLConfig(lUserID, lpInputParam, lpOutputParam);
        }

        public static uint NET_DVR_GetLastError()
        {
            return HCNetDevice.LastError;
        }
    }
}
