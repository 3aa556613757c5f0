/*
 * Holds one controller's cached record and live status and applies edits to it. Each edit method
 * reads the stored row, writes the change through DALHardware, mirrors the new values into Data,
 * and logs old against new through the mediator. Exceptions in these methods are caught and
 * written to the exception log instead of reaching the caller. The parameter edits also mark the
 * cached status offline. Removal and door listing go through hardwareType, which the constructor
 * leaves unset, so it must be assigned before those calls.
 */
using AcsSystem;
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    /// <summary>
    /// 控制器、门禁 核心业务
    /// </summary>
    public class APControl
    {
        /// <summary>
        /// Per-model behaviour used by Remove to disconnect and by GetDoorList to add door status;
        /// it is null until assigned.
        /// </summary>
        public IHardwareType hardwareType;
        public bool isBusy = false;
        public RController Data;
        public APControlStatus Status;
        private Mediator mediator;

        public APControl(RController data, APControlStatus vStatus, Mediator mediator)
        {
            this.mediator = mediator;
            Status = vStatus;
            Data = data;
        }

        public string GetRecBase64Update(ushort index, ref ushort crc)
        {
            return "";
        }

        // 网络参数构建对象                                                                                                                                                        
        public void InsertHardware(Hashtable Controller)
        {
            // The id returned by the insert is kept in Data.ControlID, so later door lookups keyed
            // on it find this controller's rows.
            int ControlID = DALHardware.InsertHardware(Controller);
            Data.ControlID = ControlID;
        }

        // 编辑IP参数构建对象
        public void UpdateHardware(System.Collections.Hashtable data, out string oldSerial)
        {
            // Set first so the out value is defined even when the lookup or update throws; it
            // stays empty in that case.
            oldSerial = "";
            try
            {
                string ControlID = data["id"].ToString();
                // The stored row is read before the update, so both oldSerial and the log entry
                // carry the values from before the edit.
                Hashtable oldData = DALHardware.GetController(ControlID);
                oldSerial = APExternal.ToString(oldData["Serial"], "");
                
                DALHardware.UpdateHardware(data);
                mediator.SaveLog(Language.Current.Cntrl_Edit, true, oldData, data);
                // When the data model switch is "1", a row with operflag U is queued in the upload
                // table. It is skipped unless both id and Serial are non-empty, and a failed
                // insert is only logged.
                if (GlobalAPConfig.gsCustomer.DataModel.isOpen == "1")
                {
                    System.Collections.Hashtable Control_ht = new System.Collections.Hashtable();
                    if (APExternal.ToString(data["id"], "") != "" && APExternal.ToString(data["Serial"], "") != "")
                    {
                        Control_ht["ControlID"] = APExternal.ToString(data["id"], "");
                        Control_ht["Serial"] = APExternal.ToString(data["Serial"], "");
                        Control_ht["operflag"] = "U";
                        Control_ht["devicename"] = APExternal.ToString(data["Name"], "");
                        bool b_Control = DALHardware.InsertControlInfoToTable(Control_ht);
                        if (!b_Control)
                        {
                            ControllerLog.SetLog("更新GScontrolUpload表失败");
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Edit, ex.Message);
            }
        }

        // 编辑参数
        public void EditParam(Hashtable data)
        {
            try
            {
                // data must carry an id; a missing key throws inside the try and ends in the
                // exception log with nothing saved.
                string ControlID = data["id"].ToString();
                Hashtable oldData = DALHardware.GetController(ControlID);
                // The database write comes first, so the cached Data fields change only after it
                // succeeds.
                DALHardware.EditParam(data);
                Data.Group = (byte)APExternal.ToInt(data["Group"], 0);//自定义组号
                // LockEach arrives as list text and is packed into one byte by DBUtil.List2Bit.
                Data.LockEach = (byte)DBUtil.List2Bit(APExternal.ToString(data["LockEach"], ""));
                Data.AlarmTime = (ushort)APExternal.ToInt(data["AlarmTime"],0);
                Data.fireTime = (ushort)APExternal.ToInt(data["fireTime"],0);
                Data.DuressPIN = APExternal.ToString(data["DuressPIN"],"");
                // Clearing both flags makes the cached status report the controller as offline
                // after the edit.
                Status.Online = false;
                Status.ESDOnline = false;

                mediator.SaveLog(Language.Current.Cntrl_Edit, true, oldData, data);
            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Edit, ex.Message);
            }
        }
        /// <summary>
        /// 编辑参数-电梯
        /// </summary>
        /// <param name="data"></param>
        public void EditLiftParam(Hashtable data)
        {
            try
            {
                string ControlID = data["id"].ToString();
                Hashtable oldData = DALHardware.GetController(ControlID);

                // Each input is normalised with defaults (mostly 0), and the same values are later
                // written back into data. The caller's hashtable, the database and the log
                // therefore all see the converted forms.
                byte vGroup = (byte)APExternal.ToInt(data["Group"], 0);
                ushort vOpenTime = (ushort)APExternal.ToInt(data["OpenTime"],0);
                ushort vFloorDelay = (ushort)APExternal.ToInt(data["FloorDelay"], 0);
                int vis16 = APExternal.ToInt(data["is16"], 0);
                string vDuressPIN = APExternal.ToString(data["DuressPIN"], "");

                int vAlarmMast1 = APExternal.ToInt(data["AlarmMast1"], 0);//分控制器报警使能
                int vAlarmMast2 = APExternal.ToInt(data["AlarmMast2"], 0);//主机报警使能
                ArrayList vOutPut = APExternal.ToArrayList(data["OutPut"]);//读头十六路输出表

                // The output table is packed eight entries per byte. A list of 64 entries fills 8
                // bytes, and any other count gets a 4-byte buffer, which holds 32 entries.
                string[] buffer;
                if (vOutPut.Count == 64)
                {
                    buffer = new string[8];
                }
                else
                {
                    buffer = new string[4];//读头十六路输出表
                }

                int aa = 0;
                int bb = 0;
                byte tmpValue = 0;

                // bb runs from 1 to 8 as the bit position passed to ByteToBitSet. On the eighth
                // bit the byte is stored as two hex digits and a new byte starts, so entries past
                // the last full group of 8 are dropped.
                for (int i = 0; i < vOutPut.Count; i++)
                {
                    int vBit = APExternal.ToInt(vOutPut[i], 0);
                    bb = bb + 1;
                    tmpValue = APExternal.ByteToBitSet(tmpValue, bb, vBit);
                    if (bb == 8)
                    {
                        bb = 0;
                        buffer[aa] = tmpValue.ToString("X").PadLeft(2, '0');
                        tmpValue = 0;
                        aa++;
                    }
                }

                string vOutPut2 = "";

                // Bytes are prepended, so buffer[0] ends up rightmost: bytes 01, 02, 03, 04 give
                // "04030201". Slots that were never filled are null and add nothing.
                foreach (string vBytestr in buffer)
                {
                    //注意这里需要文本倒叙处理
                    vOutPut2 = vBytestr + vOutPut2;
                }

                // The alarm enables become bits of one byte: AlarmMast1 sets 0x04 and AlarmMast2
                // sets 0x08, so both on gives 0x0C (12).
                byte tmpvalue2 = 0;
                if (vAlarmMast1 == 1)
                {
                    tmpvalue2 = System.Convert.ToByte(tmpvalue2 | 0x04);
                }

                if (vAlarmMast2 == 1)
                {
                    tmpvalue2 = System.Convert.ToByte(tmpvalue2 | 0x08);
                }

                byte vAlarmMast = tmpvalue2;

                data["AlarmMast"] = vAlarmMast;
                data["Group"] = vGroup;
                data["OpenTime"] = vOpenTime.ToString();
                data["FloorDelay"] = vFloorDelay.ToString();
                data["is16"] = vis16;
                data["DuressPIN"] = vDuressPIN;
                data["OutPut"] = vOutPut2;
                //处理电梯门参数
                Hashtable LiftDoorJson = new Hashtable();

                // The lift-door settings are gathered into a separate table with their own
                // defaults (mostly 1) and stored as one encoded JSON value.
                LiftDoorJson["TalkbackOpenTime"] = APExternal.ToInt(data["TalkbackOpenTime"], 1);
                LiftDoorJson["AlertTime"] = APExternal.ToInt(data["AlertTime"], 1);
                LiftDoorJson["ProhibitCardsTime"] = APExternal.ToInt(data["ProhibitCardsTime"], 1);
                LiftDoorJson["MCardsOpen"] = APExternal.ToInt(data["MCardsOpen"], 0);
                LiftDoorJson["MCardsOpenInOut"] = APExternal.ToInt(data["MCardsOpenInOut"], 1);
                LiftDoorJson["No2InputTime"] = APExternal.ToInt(data["No2InputTime"], 1);
                LiftDoorJson["IsSubCard"] = APExternal.ToInt(data["IsSubCard"], 0);

                int vArbitrarily1 = APExternal.ToInt(data["Arbitrarily1"], 0);
                int vArbitrarily2 = APExternal.ToInt(data["Arbitrarily2"], 0);
                int vArbitrarily3 = APExternal.ToInt(data["Arbitrarily3"], 0);
                int vArbitrarily4 = APExternal.ToInt(data["Arbitrarily4"], 0);
                // Each of the four Arbitrarily flags sets one bit from 0x01 to 0x08; with flags 1
                // and 3 on, the value is 0x05.
                byte ArbitrarilyValue = 0;
                if (vArbitrarily1 == 1)
                {
                    ArbitrarilyValue = System.Convert.ToByte(ArbitrarilyValue | 0x01);
                }

                if (vArbitrarily2 == 1)
                {
                    ArbitrarilyValue = System.Convert.ToByte(ArbitrarilyValue | 0x02);
                }

                if (vArbitrarily3 == 1)
                {
                    ArbitrarilyValue = System.Convert.ToByte(ArbitrarilyValue | 0x04);
                }

                if (vArbitrarily4 == 1)
                {
                    ArbitrarilyValue = System.Convert.ToByte(ArbitrarilyValue | 0x08);
                }

                LiftDoorJson["Arbitrarily"] = ArbitrarilyValue;

                // data holds the encoded JSON and the packed values before the database call, and
                // Data receives the same values afterwards.
                data["LiftDoorJson"] = APExternal.Encode(LiftDoorJson);

                DALHardware.EditLiftParam(data);

                Data.Group = vGroup;
                Data.OpenTime = vOpenTime;
                Data.FloorDelay = vFloorDelay;
                Data.is16 = vis16;
                Data.DuressPIN = vDuressPIN;
                Data.AlarmMast = vAlarmMast;
                Data.LiftDoorJson = APExternal.Encode(LiftDoorJson);
                Data.OutPut = vOutPut2;
                Status.Online = false;
                Status.ESDOnline = false;

                mediator.SaveLog(Language.Current.Cntrl_Edit, true, oldData, data);
            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Edit, ex.Message);
            }
        }

        /// <summary>
        /// 编辑识别距离与识别分数参数，只存库
        /// </summary>
        /// <param name="data"></param>
        public void EditMFDParam(Hashtable data)
        {
            try
            {
                string ControlID = data["id"].ToString();
                // Only the two recognition fields are encoded into one value and stored. No change
                // log is written here, and the cached Data is untouched apart from the offline
                // flags.
                Hashtable physIdentifyInfo = new Hashtable();
                physIdentifyInfo["identifyDistance"] = APExternal.ToString(data["identifyDistance"], "");
                physIdentifyInfo["identifyScores"] = APExternal.ToString(data["identifyScores"], "");

                DALHardware.EditMFDParam(ControlID, APExternal.Encode(physIdentifyInfo));
                Status.Online = false;
                Status.ESDOnline = false;

            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Edit, ex.Message);
            }
        }

        // 设置ESD参数
        public void EditESDParam(string ControlID, string EsdData)
        {
            try
            {
                // The new ESD text is saved, parsed into Data.ESD, then passed on through
                // SetControlESD for this controller. The log records the old row against an empty
                // table.
                Hashtable oldData = DALHardware.GetController(ControlID);
                DALHardware.ControESDSetValues(ControlID,EsdData);
                Data.ESD = APExternal.ToHashtable(EsdData);
                ControllerDistribute.ControllerAddDistribute.SetControlESD(ControlID);
               
                mediator.SaveLog(Language.Current.Cntrl_Edit, true, oldData, new Hashtable()); 
            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Edit, ex.Message);
            }
        }

        // 移除门禁
        public void Remove(string Serial)
        {
            try
            {
                // The controller row is found by serial to get its id. Time zones and doors keyed
                // by that id are removed before the controller itself, and the hardware link is
                // dropped last; a throw at any step skips the remaining steps.
                Hashtable data = DALHardware.GetControllerbySerial(Serial);
                string id = APExternal.ToString(data["ControlID"],"");
                DALHardware.RemoveDoorTz(id);
                DALHardware.RemoveDoor(id);
                DALHardware.RemoveHardware(Serial);
                mediator.SaveLog(Language.Current.Cntrl_Del, true, data, null);

                hardwareType.Disconnect(Serial);
                
            }
            catch (System.Exception ex)
            {
                mediator.SaveExceptLog(Language.Current.Cntrl_Del, ex.Message);
            }
        }
        // 获取门禁对象门
        public Hashtable GetDoorList(string id, byte DoorStatus, bool Online)
        {
            // Doors come from the in-memory table keyed on Data.ControlID. Status is added in
            // place only when there are doors, and the list is turned into a result set starting
            // at index 0.
            List<Hashtable> dataTable = MemoryTBHandle.VDoor.GetVDoorDataTable(Data.ControlID.ToString());

            if (dataTable.Count > 0)
            {
                hardwareType.AddDoorStatus(ref dataTable, DoorStatus, Online);
            }
            return DBUtil.GetSelectRs(dataTable, 0);
        }


        // 获取门禁对象门
        public List<Hashtable> GetDoorList( byte DoorStatus, bool Online)
        {
            // Same lookup as above, but AddDoorStatus always runs and its returned list is passed
            // back as is.
            List<Hashtable> dataTable = hardwareType.AddDoorStatus(MemoryTBHandle.VDoor.GetVDoorDataTable(Data.ControlID.ToString()), DoorStatus, Online);
            return dataTable;
            
        }

    }
}
