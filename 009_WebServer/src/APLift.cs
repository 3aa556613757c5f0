/*
 * Handles a lift controller (control type 0x05) that talks through the shared pack object and
 * SendAndReturn from the base class. Incoming heartbeats bind the TCP channel on first contact,
 * are reported and acknowledged, hand back a queued command when one exists and trigger a clock
 * sync after repeated drift. Card-read events are stored before they are acknowledged.
 * Configuration, card and time-zone calls each build a frame in pack and send it, but all of them
 * return false while the controller is busy. BatchAddDoor creates the controller's door rows and
 * sets up access and time zones for the first door only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AcsTcp;
using NorleVo;
using AcsSystem;
using WebServer.CardEventRecord;
using System.Threading;

namespace WebServer
{
    public class APLift : THardwareType
    {
        /// <summary>
        /// Counts heartbeats whose timestamp is 20 s or more away from local time; the clock is set
        /// once it reaches 3.
        /// </summary>
        private int countHeartSetTime = 0;

        public APLift(Mediator _mediator,
           OnStatusChange onchange,
           OnAlarm onalarm,
           OnReadCard onreadcard)
            : base(_mediator, onchange, onalarm, onreadcard)
        {
            pack.ControlType = 0x05;
        }


        /// <summary>
        /// Copies the first four time-zone entries into TZ1 to TZ4; TZ must hold at least four
        /// items.
        /// </summary>
        public override void GetTZ(ref RDoorTZData data)
        {
            data.TZ1 = Convert.ToByte(data.TZ[0]);
            data.TZ2 = Convert.ToByte(data.TZ[1]);
            data.TZ3 = Convert.ToByte(data.TZ[2]);
            data.TZ4 = Convert.ToByte(data.TZ[3]);
        }

       

        public override byte GetDoorNumofControl()
        {
           
            return 32;
        }

        public override byte GetControlType()
        {
            return 0x05;
        }

        public override byte DoorTZNumOfController()
        {
            return 16;
        }



        /// <summary>
        /// An empty serial means the connection is not yet tied to a controller. The serial is then
        /// taken from the heartbeat, and that controller's socket is given this TCP channel and
        /// serial, so later sends on the serial reach it.
        /// </summary>
        public override void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {
            byte[] dataParam = new byte[2048];
            int itemp = 0;
            RAcsEvent evt = new RAcsEvent();
            bool result = pack.unPackHeartEventLift(buffRX, out evt);

            if (!result)
            {
                return;
            }
            APControl controller = null;
            if (serial == "")
            {
                serial = evt.Serial;
                controller = mediator.GetControlBySerial(serial);
                if (controller.hardwareType == null)
                {
                    return;
                }
                controller.hardwareType.GetSocket().SetITcp(controllerTCPChanne);
                controller.hardwareType.GetSocket().SetSerial("", serial, "");
            }
            else evt.Serial = serial;
            if (controller == null)
            {
                controller = mediator.GetControlBySerial(serial);
                if (controller.hardwareType == null)
                {
                    return;
                }
            }
            // Heartbeats that arrive while the controller is busy are dropped without an
            // acknowledgement.
            if (controller.isBusy)
            {
                return;
            }

            controller.hardwareType.SetBasePack(pack);
            TimeSpan span = DateTime.Now - evt.Datetime;
            onchange(0, evt, "EventHandler");

            // This acknowledgement is built into pack's transmit buffer, which is the buffer sent
            // below when no queued command is waiting.
            pack.AckEvent(0x56, evt.ReturnIndex, Convert.ToByte(evt.Door), false);

            PullPublicParam.SetPullPublicParam(serial, pack.isEndDate, pack.isNameUtf8, pack.isShowName, pack.isCardorPIN);


            byte[] result2 = null;
            // Only heartbeats longer than 0x1E bytes carry the command index and result. These are
            // passed to the command queue, which may return a ready frame to send in place of the
            // plain acknowledgement.
            if (len > 0x1E)
            {
                TCPData.RAcsStatus data = TCPData.TCPBufAndStruct.HeartStruct(buffRX, pack.ControlType);
                 result2 = ControllerPullCmdTask.GetAckHeart(serial, data.IndexCmd, data.CmdOK);


            }
            if (result2 != null)
            {
                SendAndReturn(serial, result2, 0);
            }
            else
            {
                SendAndReturn(serial, GetTXBuffer(), 0);
            }
            

            // The drift count is not reset by heartbeats within 20 s, so the three drifted
            // heartbeats need not be consecutive. For example, with drift of 25 s the third such
            // heartbeat sends the time frame after a 500 ms pause.
            if (Math.Abs(span.TotalSeconds) < 20)
            {
                return;
            }
            countHeartSetTime++;
            if (countHeartSetTime < 3)
            {
                return;
            }
            Thread.Sleep(500);

            pack.SetTime(DateTime.Now);
            // CalcSum gives the built frame and its length in itemp, and only that many bytes are
            // copied out and sent.
            dataParam = pack.CalcSum(ref itemp);
            byte[] data1 = new byte[itemp];
            Array.ConstrainedCopy(dataParam, 0, data1, 0, itemp);
            SendAndReturn(serial, data1, 0);
            countHeartSetTime = 0;

        }

        public override bool SetControl(RController Data)
        {
            if (IsBusy())
            {
                return false;
            }
            pack.SetLiftControl(Data);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 100);
        }


        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            if (IsBusy())
            {
                return false;
            }
            pack.AddLiftCard(vEmp, TZ, Status);
            return SendAndReturn(serial, GetTXBuffer(), 400);
        }

        /// <summary>
        /// The event is stored first, and its acknowledgement depends on whether that worked.
        /// Errors are only written to the WebSocket log, and no acknowledgement is sent for them.
        /// </summary>
        public override void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
            try
            {
                RAcsEvent evt = new RAcsEvent();
                pack.unPackReadLiftEvent(buffRX, out evt);
                evt.Serial = serial;

                bool b = false;
                byte InReader = evt.Reader;
                APControl controller = mediator.GetControlBySerial(evt.Serial);
                if (controller.isBusy)
                {
                    return;
                }
                MTmpCardEvent evt1 = new MTmpCardEvent();
                evt1.Serial = evt.Serial;
                evt1.CardNo = evt.CardNo;
                evt1.EventTime = evt.Datetime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                evt1.EventType = evt.EventType;
                evt1.Reader = evt.Reader;
                evt1.DoorIndex = evt.Door;
                bool result = CardEventRecordHandle.Add(evt1, false);
                if (result == false)
                {
                    // When the record is not stored, the acknowledgement carries the bitwise
                    // complement of the event index; for example 0x05 becomes 0xFA.
                    evt.ReturnIndex =(byte) ~evt.ReturnIndex;
                }
                pack.AckEvent(0x53, evt.ReturnIndex, InReader, b);

                SendAndReturn(serial, GetTXBuffer(), 0);
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog("函数ReadCardEventHandler:" + ex.Message);
            }


        }


        /// <summary>
        /// Door count comes from the controller record, or from GetDoorNumofControl (32) when that
        /// count is 0. Door addresses are zero-based and names run "Name-1", "Name-2" and so on.
        /// Out-of-range open and close-out times fall back to 10. Every new door starts disabled
        /// with pass-back on.
        /// </summary>
        public override void BatchAddDoor(APControl hardware)
        {
            int controlid = hardware.Data.ControlID;
            DataTable doorinfo = DADoor.GetDoorStructure();

            DataRow row;
            int timeOpen = DALHardware.GetOpenDoorTime(hardware.hardwareType.GetControlType());
            if ((timeOpen > 0xFFFF) || (timeOpen < 0))
            {
                timeOpen = 10;
            }
            int Outopentime = GlobalAPConfig.CloseOutTime.DataModel.times;
            if ((Outopentime > 0xFF) || (Outopentime < 0))
            {
                Outopentime = 10;
            }
            int len = 0;
            if (hardware.Data.DoorNum != 0)
            {
                len = hardware.Data.DoorNum;
            }
            else
            {
                len = hardware.hardwareType.GetDoorNumofControl();
            }
            for (int i = 0; i < len; i++)
            {
                row = doorinfo.NewRow();
                {
                    row["ControlID"] = controlid;
                    row["DoorName"] = hardware.Data.Name + "-" + (i + 1);
                    row["DoorAddress"] = i;
                    row["OpenTime"] = timeOpen;
                    row["CloseOutTime"] = Outopentime;
                    row["DoorAlerm2Long"] = false;
                    row["PassBack"] = true;
                    row["DoorEnable"] = false;
                    row["AlarmMast"] = 0;
                    row["AlarmTime"] = 10;
                    row["isKQ"] = true;
                    row["MCardsOpen"] = 0;
                    row["MCardsOpenInOut"] = 0;

                    doorinfo.Rows.Add(row);
                }
            }
            bool b = DADoor.BatchAddDoor(doorinfo);
            if (b)
            {
                DataTable doors = DADoor.QueryDoorList(controlid + "");
                bool isAddTimeZone = true;
                foreach (DataRow row1 in doors.Rows)
                {
                    Hashtable table = new Hashtable();
                    table["DoorName"] = row1["DoorName"].ToString("");
                    table["DoorAddress"] = row1["DoorAddress"].ToInt(0);
                    table["DoorID"] = row1["DoorID"].ToInt(0);

                    APDoor door = new APDoor(hardware, table, mediator);

                    // Only the first door returned by the query gets access rows and time zones.
                    if (isAddTimeZone)
                    {
                        isAddTimeZone = false;
                        Hashtable table1 = new Hashtable();
                        table1["DoorID"] = row1["DoorID"].ToInt(0);
                        table1["Item"] = 0;
                        table1["STDoor"] = "";
                        table1["ControlID"] = controlid;
                        //加入一条数据到门禁权限表
                        mediator.InitLiftDoorAccess(table1);
                        mediator.InitLiftDoorAccessTZ(table1);
                        AddTimeZone(hardware, door);
                    }
                }
            }
        }


        /// <summary>
        /// Inserts one time-zone row per index from 0 up to DoorTZNumOfController() - 1, which is
        /// 16 rows for this type, and reloads the door's time zones after each insert.
        /// </summary>
        private void AddTimeZone(APControl hardware, APDoor door)
        {

            for (int i = 0; i < hardware.hardwareType.DoorTZNumOfController(); i++)
            {
                //插入数据
                DALHardware.InsertDoorTz(hardware.Data.ControlID, Convert.ToInt32(door.DoorID), i);
                LoadTimeZone(door);
            }
        }

        /// <summary>
        /// 加载门的时间段
        /// </summary>
        /// <param name="door"></param>
        private void LoadTimeZone(APDoor door)
        {
            // Each constructed APTimeZone is handed the mediator; the loop keeps no reference to
            // it.
            List<Hashtable> tzList = DALHardware.GetDoorTZ(door.DoorID);
            foreach (Hashtable item in tzList)
            {
                APTimeZone tz = new APTimeZone(item, mediator);
            }
        }

        public override bool SetDoor(RController Data, RDoor door)
        {
            if (IsBusy())
            {
                return false;
            }
            pack.SetLiftDoor(Data);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 100);
        }



        public override bool DelTimeZone(string serial, byte Door)
        {
            if (IsBusy())
            {
                return false;
            }
            pack.DelLiftTimeZone(Door);
            return SendAndReturn(serial, GetTXBuffer(), 100);
        }




        /// <summary>
        /// Records build up in pack until AddLiftCards returns true or the last record arrives;
        /// only then is the buffer sent, with isSend set. Otherwise the method returns true so the
        /// caller keeps adding. A false from CheckCardNumInPack stops the call before anything is
        /// added.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            if (IsBusy())
            {
                return false;
            }
            bool result = false;
            if (!pack.CheckCardNumInPack())
            {
                return false;
            }
            result = pack.AddLiftCards(CardIndex, vEmp, TZ, Status, isLast);
            
            if (result || isLastRecord)
            {
                isSend = true;

                result = SendAndReturn(serial, GetTXBuffer(), 1500);
                return result;
            }
            return true;
          
        }

    }
}
