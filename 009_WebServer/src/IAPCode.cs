using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 码的类型：0 二维码，1 IC/ID卡，2 身份证
    /// </summary>
    public enum TCodeType
    {
        QRCode = 0,
        RFID = 1,
        Identity = 2
    }

    /// <summary>
    /// 自动下载：把人员（VEmployee 行）下发到序列号为 Serial 的控制器
    /// </summary>
    public delegate void SentEmpAcs2Data(Hashtable emp, string Serial);

    /// <summary>
    /// 码处理（二维码、卡、身份证）：事件池与 Mediator 通过它查询权限、保存事件
    /// </summary>
    public interface IAPCode
    {
        void SetAddEventShow(AddEventShow _event);
        void SetDownLoadEmp(SentEmpAcs2Data data);
        /// <summary>
        /// relay, OpenDoor and Ack are always assigned. EventIndex is passed in and may be
        /// advanced.
        /// </summary>
        void OnInsertCode(int type, RCodeData data, out byte relay, out bool OpenDoor, out bool Ack, ref uint EventIndex);
        void OnSaveEvent(TCodeType type, Hashtable emp, string Serial, DateTime Datetime, string CardNo, string RealCard, int Door, byte EventType, ushort CardIndex, byte reader);
        /// <summary>
        /// The matched row is returned, and the access decision is reported through AcsOK.
        /// </summary>
        Hashtable SelectEmpACS(TCodeType type, Hashtable emp, string Card, string ControlID, string Door, byte Reader, out bool AcsOK);
        RCodeData GetCardStruct(string Serial, DateTime Datetime, string Code, int Door, byte EventType, uint CardIndex, byte reader);
        /// <summary>
        /// photo is optional and defaults to null.
        /// </summary>
        RCodeData GetChinaCardStruct(string Serial, DateTime Datetime, byte Event, byte Reader,
            string Name, string Sex, string Nation, DateTime Birthday, string Address, string PensonCode,
            string Dept, DateTime DateFrm, DateTime DateTo, byte[] photo = null);
    }
}
