/*
 * Handles an RFID card read. The employee is looked for first in the in-memory table and otherwise
 * by the reformatted card number. OnLineMode then either fully handles the read for type 15
 * controllers or lets OnInsertCode continue. On the continuing path, an opened door can trigger
 * sending the employee record to the reporting controller through OnSendEmpAcs2Data, after which
 * the event is saved. A false return from OnLineMode signals that its event has already been
 * saved.
 */
using AcsSystem;
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Data;
using System.Management.Instrumentation;
using WebServer.ControllerDistribute;

namespace WebServer
{
    /// <summary>
    /// Rfid读卡处理
    /// </summary>
    public class RFIDCard : TBaseCode
    {
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        public RFIDCard(Mediator mediator) : base(mediator)
        {
            lr = mediator;
        }

        /// <summary>
        /// Raised with the employee table and the controller serial. Nothing happens when no
        /// handler is attached, because of the null-conditional invoke.
        /// </summary>
        public event SentEmpAcs2Data OnSendEmpAcs2Data;

        public override void OnInsertCode(RCodeData data, out byte relay, out bool OpenDoor, out bool Ack, ref uint EventIndex, string json = null)
        {
            Ack = false;
            relay = 0;
            try
            {
                // Unlike the QR path, relay carries the reader number, so reader 2 gives relay 2.
                relay = Convert.ToByte(data.Reader);
                #region 查询人员信息
                Hashtable emp = MemoryTBHandle.VEmployee.GetEmpCardReal(data.Code);

                if (emp == null)
                {
                    // On a memory miss, the code is first passed through DALEvent.GetCardFormat,
                    // and that result, not the raw code, is used for the second lookup.
                    string cardRaw = DALEvent.GetCardFormat(data.Code);
                    emp = lr.GetEmpCardReal(cardRaw);
                }
                OpenDoor = emp.Count > 0;
                data.emp = emp;
                #endregion
                // Returning when OnLineMode yields false prevents a second OnSaveEvent for reads
                // it has already saved.
                if (!OnLineMode(data, ref OpenDoor, ref EventIndex, emp)) return;
                // Sending requires all of these: an open door, EventIsNeedDown true for the
                // current event type, IsAutoDownload equal to 1, and a read within 5 seconds of
                // now in either direction. EmpCanDown must also approve the enable flag, the end
                // date (now when absent) and the deleted flag; Convert.ToBoolean turns a null flag
                // into false.
                if (OpenDoor && lr.EventIsNeedDown(data.EventType))
                {
                    if (AcsSystem.GlobalAPConfig.BaseController.DataModel.IsAutoDownload == 1)
                    {
                        if (Math.Abs((DateTime.Now - data.Datetime).TotalSeconds) <= 5)
                        {
                            var flag = lr.EmpCanDown(Convert.ToBoolean(emp["EmpEnable"]), APExternal.ToDate(emp["EndDate"], DateTime.Now), Convert.ToBoolean(emp["Deleted"]));
                            if (flag)
                            {
                                OnSendEmpAcs2Data?.Invoke(emp, data.Serial);
                            }
                        }
                    }
                }
                //保存事件
                OnSaveEvent(data, ref EventIndex, json);
            }
            catch (Exception ex) { stopwatch.Stop(); ControllerLog.SetLog("OnInsertCode:" + ex.ToString()); OpenDoor = false; }
        }


        /// <summary>
        /// 是否为联机模式
        /// </summary>
        /// <returns>true为联机模式，false为脱机模式</returns>
        private bool IsOnLine()
        {
            Hashtable data = GlobalAPConfig.ChinaCard.GetData();
            // Unlike the QR check, this needs ChinaCard2Exist, so QR and RFID online modes use
            // separate flags while sharing ChinaCardModel.
            return APExternal.ToString(data["ChinaCardModel"], "") == "0" && APExternal.ToString(data["ChinaCard2Exist"], "") == "true";
        }

        /// <summary>
        /// 联联机验证逻辑
        /// </summary>
        /// <param name="data"></param>
        /// <param name="OpenDoor"></param>
        /// <param name="EventIndex"></param>
        private bool OnLineMode(RCodeData data, ref bool OpenDoor, ref uint EventIndex, Hashtable emp)
        {
            //判断是否是联机模式
            if (IsOnLine())
            {
                ////联机模式
                Hashtable Controller = DALHardware.GetControllerbySerial(data.Serial);
                // A controller that is not found or is of another type leaves OpenDoor untouched
                // and ends in the true return, so the caller continues with its own save.
                if (Controller.Count > 0 && APExternal.ToInt(Controller["Type"], 0) == 15)
                {
                    OpenDoor = false;//先默认不开门
                    //通讯判断是否超时
                    if (Math.Abs((DateTime.Now - data.Datetime).TotalSeconds) > 10)
                    {
                        //通讯超时
                        data.EventType = lr.GetEventOutTime(data.Reader);
                        OnSaveEvent(data, ref EventIndex, null);
                        OpenDoor = false;
                        // A read more than 10 seconds away from now is saved with the timeout
                        // event, and false tells the caller to stop.
                        return false;
                    }
                    Byte EventType = 55; //初始权限不合法
                    //逻辑判断，是否开门
                    Hashtable newEmp = SelectChinaEmp(emp, data.Code, APExternal.ToString(Controller["ControlID"], ""), data.Door.ToString(), data.Reader, 10, 11, out OpenDoor);
                    // SelectChinaEmp receives 10 and 11 here instead of the QR path's 32 and 33,
                    // and it sets OpenDoor through the ref parameter. The result's Event value, or
                    // 0, is stored.
                    EventType = Convert.ToByte(APExternal.ToInt(newEmp["Event"], 0));
                    data.EventType = EventType;
                    OnSaveEvent(data, ref EventIndex, null);
                    // Handled reads return false whatever OpenDoor became, so type 15 controllers
                    // never reach the auto-download step.
                    return false;
                }
            }
            return true;
        }
    }
}
