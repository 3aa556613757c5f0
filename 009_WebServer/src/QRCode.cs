/*
 * Handles a scanned QR code. OnInsertCode uses the employee table returned for the code and, when
 * the online settings hold, runs OnLineMode; it then marks the pass as entry or exit and saves the
 * event. For type 15 controllers, OnLineMode chooses and saves the event itself, so OnInsertCode
 * returns without saving a second time. Other controllers fall through to the normal save.
 */
using AcsSystem;
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using WebServer;

namespace WebServer
{
    /// <summary>
    /// 二维码读卡处理
    /// </summary>
    public class QRCode : TBaseCode
    {
        public QRCode(Mediator mediator) : base(mediator)
        {
            lr = mediator;
        }

        /// <summary>
        /// relay is always 0 here and Ack always false. OpenDoor starts as true when the employee
        /// table returned for the code has any entry. Any exception is logged with its stack trace
        /// and turns OpenDoor off.
        /// </summary>
        public override void OnInsertCode(RCodeData data, out byte relay, out bool OpenDoor, out bool Ack, ref uint EventIndex, string json = null)
        {
            Ack = false;
            relay = 0;
            try
            {
                #region 查询人员信息
                Hashtable emp = lr.GetEmpQRCode(data.Code.ToString());
                OpenDoor = emp.Count > 0;
                // The table is attached to data before the online check so later steps see the
                // person. When the door opens, an odd Reader such as 3 (3 & 1 = 1) records event
                // 33, and an even one such as 2 records 32.
                data.emp = emp;
                #endregion

                //判断是否是联机模式
                if (IsOnLineMode())
                {
                    //是联机模式，验证人员信息
                    OnLineMode(data, out OpenDoor, ref EventIndex, emp);
                    //类型15控制器的事件已在联机验证中保存
                    if (APExternal.ToInt(DALHardware.GetControllerbySerial(data.Serial)["Type"], 0) == 15) return;
                }

                //开门事件
                if (OpenDoor)
                {
                    //区分进门还是出门，1进门，0出门
                    if ((data.Reader & 1) == 1) data.EventType = 33; else data.EventType = 32;
                }
                //保存事件
                OnSaveEvent(data, ref EventIndex, json);
            }
            catch (Exception ex) { APExternal.Error("QRCode", "Server", "OnInsertCode", ex.StackTrace); OpenDoor = false; }
        }

        /// <summary>
        /// 是否为联机模式
        /// </summary>
        /// <returns>true为联机模式，false为脱机模式</returns>
        private bool IsOnLineMode()
        {
            Hashtable data = GlobalAPConfig.ChinaCard.GetData();
            // Both settings must match exactly, and string equality is case-sensitive.
            // ChinaCardModel must be "0" and QRCode2Exist must be "true", so a value such as
            // "True" means offline.
            return APExternal.ToString(data["ChinaCardModel"], "") == "0" && APExternal.ToString(data["QRCode2Exist"],"")=="true";
        }


        /// <summary>
        /// 联机模式验证逻辑
        /// </summary>
        /// <param name="data"></param>
        /// <param name="OpenDoor"></param>
        /// <param name="EventIndex"></param>
        private void OnLineMode(RCodeData data, out bool OpenDoor, ref uint EventIndex, Hashtable emp)
        {
            Hashtable Controller = DALHardware.GetControllerbySerial(data.Serial);
            OpenDoor = emp.Count > 0;
            //联机模式
            if (APExternal.ToInt(Controller["Type"], 0) == 15)
            {
                // Only type 15 controllers decide here; for others OpenDoor keeps the
                // employee-count result. The timeout test uses the absolute gap, so an event
                // stamped 12 seconds ahead of or behind now counts as timed out.
                OpenDoor = false;//先默认不开门
                //通讯判断是否超时
                if (Math.Abs((DateTime.Now - data.Datetime).TotalSeconds) > 10)
                {
                    //通讯超时
                    data.EventType = lr.GetEventOutTime(data.Reader); //通讯超时
                    OnSaveEvent(data, ref EventIndex, null);
                    OpenDoor = false;
                }
                else
                {
                    Byte EventType = 55; //初始权限不合法
                    //逻辑判断，是否开门
                    if (Controller.Count > 0)
                    {
                        // SelectChinaEmp gets 32 and 33, the same exit and entry codes as the
                        // normal QR path, and sets OpenDoor. The Event value of its result becomes
                        // the saved event type, falling back to 0.
                        Hashtable newEmp = SelectChinaEmp(emp, data.Code, APExternal.ToString(Controller["ControlID"], ""), data.Door.ToString(), data.Reader, 32, 33, out OpenDoor);
                        EventType = Convert.ToByte(APExternal.ToInt(newEmp["Event"], 0));
                    }
                    data.EventType = EventType;
                    OnSaveEvent(data, ref EventIndex, null);
                }
            }
        }
    }


}
