/*
 * Shared contracts between the web server and access-control hardware drivers. It defines delegate
 * shapes for status, alarm, card-read, passback and ID-card callbacks, and the IHardwareType
 * interface for sockets, card, time-zone and holiday downloads, and door commands. It also holds
 * numeric enums for controller models, upload command bytes, event codes and door-opening modes,
 * plus plain data holders for people, downloads, displayed events, daily attendance and ID-card
 * reads. Nothing here runs logic; the enum values and field defaults are what other code depends
 * on.
 */
using AcsTcp;
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    /// <summary>
    /// 控制器状态变化（心跳、上线、离线）回调
    /// </summary>
    public delegate void OnStatusChange(int type, RAcsEvent data, string from);

    /// <summary>
    /// 控制器报警回调
    /// </summary>
    public delegate void OnAlarm(string Serial, DateTime Datetime, byte Door, byte EventType, byte Reader);

    /// <summary>
    /// 二维码/实时刷卡验证回调：返回开门继电器与是否开门
    /// </summary>
    public delegate void OnReadCard(RAcsEvent data, out byte Reader, out bool Open);

    /// <summary>
    /// 反潜回/卡状态回传
    /// </summary>
    public delegate void OnDispPassBack(string Serial, UInt32 CardIndex, byte CardStatus);

    /// <summary>
    /// 身份证读卡回调
    /// </summary>
    public delegate void OnReadChina(string Serial, DateTime Datetime, byte Event, byte Reader, string Name, string Sex, string Nation, DateTime Birthday,
        string Address, string Card, string Dept, DateTime DateFrm, DateTime DateTo, byte[] Photo, out bool isAddOK, out bool Success);

    /// <summary>
    /// 设备驱动公共接口（APControl.hardwareType）
    /// </summary>
    public interface IHardwareType
    {
        /// <summary>
        /// Socket handling: CreateSocket receives the controller record, an enabled flag and a
        /// disconnect callback, SetSocket installs an existing transport with a start flag, and
        /// GetSocket and HasTcpObj read it back.
        /// </summary>
        void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect);
        void SetSocket(TAbsTcpComm vSocket, bool isStart);
        TAbsTcpComm GetSocket();
        bool HasTcpObj();
        void SetPack(basePack prBasePack);
        void SetBasePack(basePack prBasePack);
        basePack GetBasePack();
        void SetOEMCode(int code);
        void SetDispBack(OnDispPassBack back);
        void OnDisconnect(string serial);
        void Disconnect(string serial);
        byte GetDoorNumofControl();
        byte GetControlType();
        byte DoorTZNumOfController();
        void GetTZ(ref RDoorTZData data);
        /// <summary>
        /// AddCard sends one card. GetAddCardData returns a byte array and writes its length into
        /// byteLen. AddCards is the batched form: isSend is written back by reference, and
        /// isLastRecord and isLast mark the end of a batch.
        /// </summary>
        bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status);
        byte[] GetAddCardData(string serial, REmpDownload vEmp, byte[] TZ, byte Status, ref int byteLen);
        /// <summary>
        /// Card indexes are UInt16 here and in DelCard and SetCardStatus, so at most 65,536 slots
        /// (0 to 65535) can be addressed.
        /// </summary>
        bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false);
        bool AddHoliday(string serial, byte Index, DateTime frmdate, DateTime todate);
        bool ResetGroupCardState(string serial, Byte group);
        bool AddTimeZone(string serial, byte Door, RDoorTZ tz);
        bool ClearAllCards(string serial);
        /// <summary>
        /// Each door command comes in a single-door form taking Door and a multi-door form taking
        /// doors; all of them take the controller record rather than a serial.
        /// </summary>
        bool CloseDoor(RController Data, byte Door);
        bool CloseDoors(RController Data, byte doors);
        bool LockDoors(RController Data, byte doors, bool Lock);
        bool DelCard(string serial, UInt16 Index);
        bool DelHoliday(string serial);
        bool DelTimeZone(string serial, byte Door);
        bool LockDoor(RController Data, byte Door, bool Lock);
        bool Opendoor(RController Data, byte Door);
        bool OpenDoorLong(RController Data, byte Door);
        bool Opendoors(RController Data, byte doors);
        bool OpenDoorsLong(RController Data, byte doors);
        bool Reset(string serial);
        bool Restart(string serial);
        bool SetAlarm(RController Data, bool AClose, bool ALong);
        bool SetCardStatus(string serial, UInt16 Index, byte status);
        bool SetControl(RController Data);
        bool SetDoor(RController Data, RDoor door);
        bool SetFire(RController Data, bool AClose, bool ALong);
        /// <summary>
        /// As with any C# optional parameter, the defaults of 0 for all and Groups are the ones
        /// declared on the type the caller compiles against, so an implementation's own defaults do
        /// not apply when called through this interface.
        /// </summary>
        bool SetPass(string serial, byte Door, byte Reader, bool Pass, byte all = 0, byte Groups = 0);
        bool SetTime(string serial, DateTime datetime);
        /// <summary>
        /// One AddDoorStatus overload edits the caller's list through ref; the other takes a list
        /// and returns one.
        /// </summary>
        void AddDoorStatus(ref List<Hashtable> data, byte DoorStatus, bool Online);
        List<Hashtable> AddDoorStatus(List<Hashtable> data, byte DoorStatus, bool Online);
        int InsertDoor(int hardwareid, Hashtable Controller, APControl aPControl);
        void BatchAddDoor(APControl hardware);
        void UpdateDoor(Hashtable Door, int doorid, string DoorName);
        string GetDoor(Hashtable data);
        void TestSendData(string serial, byte[] data);
        void QueueOnEventStop();
        /// <summary>
        /// This has the same signature as ITcpCmd.GetDoorName, so a class implementing both
        /// interfaces satisfies both with one public method.
        /// </summary>
        string GetDoorName(string p, int Reader = 0);
    }

    /// <summary>
    /// 设备命令接口（门名称等协议相关的显示）
    /// </summary>
    public interface ITcpCmd
    {
        string GetDoorName(string p, int Reader = 0);
    }

    /// <summary>
    /// 控制器型号，数值 = TControl.Type；名称 TAP_X 即驱动类 APX（THardwareList.CreateDriver 反射，名称不同者在其 switch 中）；
    /// 人脸机等用首版 FaceTypeHandle 所列的号(20..42)，PullCloud 用 30(ControllerAddDistribute 中与人脸机并列排除的拉取型号)
    /// </summary>
    public enum TControlType : byte
    {
        /// <summary>
        /// Values skip numbers (3 to 4, 6 to 15, 17 to 19, 21, 27, 43 to 51), so treat them as byte
        /// identifiers, not as a dense range for arrays or loops.
        /// </summary>
        TAP_1Door = 0,
        TAP_2Door = 1,
        TAP_4Door = 2,
        TAP_Lift = 5,
        TAP_Http = 16,
        TAP_KfFace = 20,
        TAP_LkFace = 22,
        TAP_HM001Face = 23,
        TAP_ZGYZT = 24,
        TAP_MfdFace = 25,
        TAP_ZKFace = 26,
        TAP_ZKFP = 28,
        TAP_CyFace = 29,
        TAP_PullCloud = 30,
        TAP_DHFace = 31,
        TAP_MHKZHG5Face = 32,
        TAP_YCFace = 33,
        TAP_YfFace = 34,
        TAP_ZKFaceFP = 35,
        TAP_Gate = 36,
        TAP_CloudC = 37,
        TAP_HqFace = 38,
        TAP_BaiDuAIFace = 39,
        TAP_XjcFace = 40,
        TAP_GardaBexFace = 41,
        TAP_KsFace = 42,
        TAP_CloudC2Door = 52,
        TAP_CloudC4Door = 53,
        TAP_GateESD = 54,
        TAP_MfdQR = 55,
    }

    /// <summary>
    /// 通讯方式：名称中 as_TCP_ 换成 APTcp 即为通讯类名（THardwareType.CreateSocket 反射）
    /// </summary>
    public enum TConnMode
    {
        /// <summary>
        /// The only member has value 0, so a default-initialized TConnMode already equals
        /// as_TCP_Server.
        /// </summary>
        as_TCP_Server = 0,
    }

    /// <summary>
    /// 控制器上传帧的命令字（BufferRX[2]）
    /// </summary>
    public enum ECmd : byte
    {
        /// <summary>
        /// E_NONE is 0, the value an uninitialized ECmd holds; the other members are byte values of
        /// upload-frame commands.
        /// </summary>
        E_NONE = 0,
        E_DO_DISP_BACK = 0x52,
        E_DO_CARD_INFO = 0x53,
        E_ALARMINFO = 0x54,
        E_DO_KEY_SEND_QR = 0x55,
        E_HEART = 0x56,
        E_DO_READ_SEND_CHINA = 0x58,
        E_DO_READ_SEND_CHINA_HISTORY = 0x59,
        C_DO_CARD_INFO = 0xC3,
    }

    /// <summary>
    /// 控制器事件类型
    /// </summary>
    public static class EVENT
    {
        /// <summary>
        /// These are byte constants rather than an enum, so they compare with plain byte event
        /// fields such as OnAlarm's EventType without casts. Being const, their values are copied
        /// into referencing code at compile time.
        /// </summary>
        public const byte PC_CARD_IN = 1;
        public const byte PC_CARD_OUT = 2;
        public const byte PC_DOOR_ALARM = 40;
        public const byte PC_DOOR_OPENALARM = 41;
        public const byte PC_DOOR_FORCE = 42;
        public const byte PC_FIRE_ALARM = 43;
    }

    /// <summary>
    /// 门开门方式（界面选择值）
    /// </summary>
    public enum TIndefityType : byte
    {
        /// <summary>
        /// TIndefityType and TAcsIndetify both list ten members in the same order with implicit
        /// values 0 to 9, so member n of one lines up with member n of the other. Adding or
        /// reordering members in only one enum breaks that alignment.
        /// </summary>
        is_Card = 0, is_DCard, is_CardPIN, is_PIN, is_DoorTimer, is_alarmTimer, is_Free, is_CardOPIN, is_BttnTime, is_Client
    }

    /// <summary>
    /// 门开门方式（控制器协议值）
    /// </summary>
    public enum TAcsIndetify : byte
    {
        Access_CARD_ONLY = 0, Access_DUAL_AUTH, Access_CARD_PIN, Access_PIN_ONLY, Access_DOOTTIMER, Access_ALARMTIMER,
        Access_FREE_ACCESS, Access_CARD_OR_PIN, Access_BTTNTIME, Access_CLIENT
    }

    /// <summary>
    /// 事件中的人员
    /// </summary>
    public struct REmp
    {
        /// <summary>
        /// REmp is a struct, so assignment and parameter passing copy every field, and editing a
        /// copy leaves the original unchanged. Its string fields default to null, unlike
        /// REmpDownload's.
        /// </summary>
        public UInt32 EmployeeID;
        public int ACCESSID;
        public string EmpID;
        public string EmployeeCode;
        public string EmployeeName;
        public string EnglishName;
        public string CardNo;
        public string PersonCode;
        public string Home;
        public string Phone;
        public string Email;
        public string Car;
        public int DeptID;
        public string DeptName;
        public int JobID;
        public string JobName;
        public string AccessName;
        public string Note1;
        public string Note2;
        public string Note3;
        public string Note4;
        public string Note5;
        public string PhotoName;
        public DateTime Birthday;
        public DateTime EndDate;
        public bool Deleted;
        public bool EmpEnable;
        public int Sex;
        public int isVisitor;
    }

    /// <summary>
    /// 下载到设备的人员（卡）
    /// </summary>
    public class REmpDownload
    {
        /// <summary>
        /// Text fields start empty rather than null, CardNo starts as "0", EmpEnable as true and
        /// EndDate far in the future. A new instance therefore describes an enabled entry unless
        /// fields are overwritten.
        /// </summary>
        public UInt32 EmployeeID;
        public string EmpID = "";
        public string EmployeeName = "";
        public string EmployeeCode = "";
        public string CardNo = "0";
        public string China = "";
        public string phone = "";
        public string pin = "";
        public string QRCode = "";
        public string photo = "";
        public string PhotoBase64 = "";
        public bool Deleted;
        public bool EmpEnable = true;
        public int IsAdmin;
        public int ACCESSID;
        public string JobName = "";
        public int GESDMode;
        public DateTime EndDate = new DateTime(2099, 12, 31, 23, 59, 0);
        public string ESDMode = "";
    }

    /// <summary>
    /// 界面事件显示项
    /// </summary>
    public class REvent
    {
        /// <summary>
        /// Wraps an RAcsEvent with a sequence index; HasData and isAlarm both start false.
        /// </summary>
        public UInt32 Index;
        public bool HasData;
        public bool isAlarm;
        public RAcsEvent Event;
    }

    /// <summary>
    /// 日考勤记录（首末次刷卡）
    /// </summary>
    public class RRecEvent
    {
        /// <summary>
        /// Only First and Last start as empty strings; the other text fields start null until set.
        /// </summary>
        public DateTime KQDay;
        public string EmpID;
        public string EmployeeCode;
        public string CardNo;
        public string EmployeeName;
        public string AccessName;
        public string DeptName;
        public string JobName;
        public string AreaName;
        public string First = "";
        public string Last = "";
        public bool Sex;
        public string RecStr;
        public int worktime;
        public int Times;
    }

    /// <summary>
    /// 身份证读卡数据
    /// </summary>
    public struct RChinaCard
    {
        /// <summary>
        /// RChinaCard is a struct, but Photo is an array, which is a reference type. Copying the
        /// struct copies the reference, so both copies share one photo buffer. The fields mirror
        /// OnReadChina's parameters apart from its out flags.
        /// </summary>
        public string SerialNo;
        public DateTime Datetime;
        public byte Event;
        public byte Reader;
        public string Name;
        public string Sex;
        public string Nation;
        public DateTime Birthday;
        public string Address;
        public string Card;
        public string Dept;
        public DateTime DateFrm;
        public DateTime DateTo;
        public byte[] Photo;
    }
}
