/*
 * Routes access-control code events to one handler per code kind (QR code, RFID card, identity
 * card), each built in the constructor around the shared Mediator. Callers pick a handler either
 * by TCodeType or by a numeric type, and the call passes straight through to that handler.
 * OnSaveEvent first packs raw event fields into an RCodeData record. Callbacks are wired after
 * construction: SetAddEventShow attaches to all three handlers, SetDownLoadEmp only to the RFID
 * one.
 */
using AcsDog;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WebServer
{
    /// <summary>
    /// Signature of the callback the handlers raise through OnAddEventToShow to pass an REvent on
    /// for display.
    /// </summary>
    public delegate void AddEventShow(REvent content);

    public class APCode : IAPCode
    {
        /// <summary>
        /// Holds exactly one handler for each of the three code kinds, filled once in the
        /// constructor; every lookup below indexes it directly, so a TCodeType not added there
        /// throws KeyNotFoundException.
        /// </summary>
        Dictionary<TCodeType, TBaseCode> CodeList;

        /// <summary>
        /// Adds the same callback to every handler; calling this twice subscribes it twice, so each
        /// event is then delivered twice.
        /// </summary>
        public void SetAddEventShow(AddEventShow _event)
        {
            foreach (var item in CodeList)
            {
                item.Value.OnAddEventToShow += _event;
            }
        }

        public void SetDownLoadEmp(SentEmpAcs2Data data)
        {
            // The cast depends on the RFID entry being an RFIDCard, as the constructor sets it.
            RFIDCard pRFIDCard = (RFIDCard)CodeList[TCodeType.RFID];
            pRFIDCard.OnSendEmpAcs2Data += data;
        }

        public APCode(Mediator mediator)
        {
            CodeList = new Dictionary<TCodeType, TBaseCode>();
            CodeList.Add(TCodeType.QRCode, new QRCode(mediator));
            CodeList.Add(TCodeType.RFID, new RFIDCard(mediator));
            CodeList.Add(TCodeType.Identity, new IdentityCard(mediator));
        }

        public void OnInsertCode(int type, RCodeData data, out byte relay, out bool OpenDoor, out bool Ack, ref uint EventIndex)
        {
            TCodeType eType;
            // Maps 0 to QRCode and 1 to RFID; any other value, such as 2 or -1, falls to Identity,
            // so an unknown type never fails the lookup.
            if (type == 0)
                eType = TCodeType.QRCode;
            else if (type == 1)
                eType = TCodeType.RFID;
            else
                eType = TCodeType.Identity;
            // relay, OpenDoor and Ack are all set by the handler; this method adds no logic of its
            // own.
            CodeList[eType].OnInsertCode(data, out relay, out OpenDoor, out Ack, ref EventIndex, null);
        }

        /// <summary>
        /// 保存事件
        /// </summary>
        /// <param name="type"></param>
        /// <param name="emp"></param>
        /// <param name="Serial"></param>
        /// <param name="Datetime"></param>
        public void OnSaveEvent(TCodeType type, Hashtable emp, string Serial, DateTime Datetime, string CardNo, string RealCard, int Door, byte EventType, ushort CardIndex, byte reader)
        {
            // Any failure, including a handler throwing, is only logged, so callers get no error
            // signal.
            try
            {


                RCodeData data = new RCodeData();
                if (type == TCodeType.Identity)
                {
                    //身份证信息
                    string Name = APExternal.ToString(emp["Name"], "");
                    // Missing or unconvertible identity fields fall back to empty strings, and the
                    // dates to the current time; no photo is passed.
                    string Sex = APExternal.ToString(emp["Sex"], "");
                    string Nation = APExternal.ToString(emp["Nation"], "");
                    DateTime Birthday = APExternal.ToDate(emp["Birthday"], DateTime.Now);
                    string Address = APExternal.ToString(emp["Address"], "");
                    string PensonCode = APExternal.ToString(emp["PersonCode"], "");
                    string Dept = APExternal.ToString(emp["Dept"], "");
                    DateTime DateFrm = APExternal.ToDate(emp["DateFrm"], DateTime.Now);
                    DateTime DateTo = APExternal.ToDate(emp["DateTo"], DateTime.Now);
                    data = GetChinaCardStruct(Serial, Datetime, EventType, reader, Name, Sex, Nation, Birthday, Address, PensonCode, Dept, DateFrm, DateTo, null);
                }
                else
                    data = GetCardStruct(Serial, Datetime, CardNo, Door, EventType, CardIndex, reader);
                // RealCard and emp are set after either branch so both kinds of record carry them.
                data.RealCard = RealCard;

                // EventIndex starts at 0, and any value the handler writes back is discarded.
                uint EventIndex = 0;

                data.emp = emp;

                CodeList[type].OnSaveEvent(data, ref EventIndex, null);
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog("APCode.OnSaveEvent:" + ex.Message);
            }
        }
        /// <summary>
        /// 从考勤系统查询指定类型指定ID的人员列表
        /// </summary>
        /// <returns></returns>
        public Hashtable SelectEmpACS(TCodeType type, Hashtable emp, string Card, string ControlID, string Door, byte Reader, out bool AcsOK)
        {
            return CodeList[type].SelectEmpACS(type, emp, Card, ControlID, Door, Reader, out AcsOK);
        }

        /// <summary>
        /// Copies only the card fields; the name, identity and photo fields of the record are left
        /// unset.
        /// </summary>
        public RCodeData GetCardStruct(string Serial, DateTime Datetime, string Code, int Door, byte EventType, uint CardIndex, byte reader)
        {
            RCodeData result = new RCodeData();
            result.Code = Code;
            result.Serial = Serial;
            result.Datetime = Datetime;
            result.Door = Door;
            result.EventType = EventType;
            result.CardIndex = CardIndex;
            result.Reader = reader;
            return result;
        }

        /// <summary>
        /// Code and PersonCode both receive PensonCode, and Event and EventType both receive Event,
        /// so readers of either field see the same value.
        /// </summary>
        public RCodeData GetChinaCardStruct(string Serial, DateTime Datetime, byte Event, byte Reader,
            string Name, string Sex, string Nation, DateTime Birthday, string Address, string PensonCode,
            string Dept, DateTime DateFrm, DateTime DateTo, byte[] photo)
        {
            RCodeData result = new RCodeData();
            result.Code = PensonCode;
            result.Serial = Serial;
            result.Datetime = Datetime;
            result.Event = Event;
            result.EventType = Event;
            result.Reader = Reader;
            result.Name = Name;
            result.Sex = Sex;
            result.Nation = Nation;
            result.BirthDay = Birthday;
            result.Address = Address;
            result.PersonCode = PensonCode;
            result.Dept = Dept;
            result.DateFrm = DateFrm;
            result.DateTo = DateTo;
            result.Photo = photo;
            return result;
        }
    }
}
