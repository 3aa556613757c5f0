/*
 * Runs the server side of a framed TCP protocol for access controllers. Incoming bytes are
 * reassembled into frames (start byte 2, a two-byte length, end byte 3, and a checksum), checked,
 * and handed to EventHandler. EventHandler routes each frame by command code to a handler. Each
 * handler decodes the frame through pack, raises the callbacks passed to the constructor, and
 * replies with an acknowledgement. Outgoing commands follow one fixed order: a pack method builds
 * the command, GetTXBuffer serializes it, and SendAndReturn optionally encrypts it and sends it on
 * socket. Busy checks, model data and most handlers are virtual so a derived model can override
 * them.
 */
using NorleVo;
using AcsSystem;
using AcsTcp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WebServer.BaseTask.CustomizedTask;
using WebServer.CardEventRecord;
using WebServer.Controller;
using WebServer.ControllerDistribute;

namespace WebServer
{
    /// <summary>
    /// 应协议设计，全部需重载实现的函数说明替换模式。
    /// </summary>
    public class THardwareType : IHardwareType, ITcpCmd
    {
        protected bool isRun = false;
        protected bool isBusy = false;

        protected OnStatusChange onchange;
        protected OnAlarm onalarm;
        protected OnReadCard onreadcard;
        /// <summary>
        /// Reassembly buffer for the frame being received, with breIndex counting the bytes it
        /// holds. Any frame that would not fit in these 4096 bytes is dropped and the buffer reset.
        /// </summary>
        byte[] byteRecvEvent = new byte[4096]; 
        int breIndex = 0;
        /// <summary>
        /// Serializes reassembly and the dispatch that follows it. Every receive callback of this
        /// instance shares byteRecvEvent and breIndex.
        /// </summary>
        readonly object recvLock = new object();
        public event OnDispPassBack ondisppassback;
        public event OnReadChina onreadchina;
        protected TAbsTcpComm socket;
        /// <summary>
        /// Holds the most recently built outgoing frame as well as decode state. A command must be
        /// built here and then read back by GetTXBuffer before anything else builds into pack, or
        /// the wrong frame is sent.
        /// </summary>
        protected basePack pack;
        protected Mediator mediator;
        NewBaseLog newBaseLog;
        /// <summary>
        /// Only stores collaborators. No socket exists until CreateSocket or SetSocket is called,
        /// and until then SendAndReturn returns false.
        /// </summary>
        public THardwareType(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
        {
            mediator = _mediator;
            pack = new basePack(_mediator);

            this.onalarm = onalarm;
            this.onchange = onchange;
            this.onreadcard = onreadcard;

            newBaseLog = new NewBaseLog("TestTCP", 2);
        }

        /// <summary>
        /// Replaces the pack reference itself, unlike SetBasePack, which copies selected fields
        /// into the pack already held.
        /// </summary>
        public void SetPack(basePack prBasePack)
        {
            pack = prBasePack;
        }

        //创建TCP
        public virtual void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            string modelname = data.ConnModel.ToString();
            // Maps the connection model name to the class name used for reflection, so a value
            // such as as_TCP_X becomes APTcpX.
            modelname = modelname.Replace("as_TCP_", "APTcp");
            try
            {
                // The receive callback goes to the transport only when the controller record is
                // enabled. The constructor arguments are passed by position (serial, IP, port,
                // enabled flag, disconnect callback, receive callback), so the reflected class
                // needs a matching constructor.
                TOnReceive ondata = null;
                if (data.Enable) ondata = new TOnReceive(OnRecvEvent);
                //反射方式创建对象 apTCPSManager
                socket = DBUtil.GetObjByReflect<TAbsTcpComm>(modelname, new object[] { data.Serial, data.IP, data.Port, enabled, ondisconnect, ondata }); //反射
                // SetSocket starts the socket and subscribes OnRecvEvent only when the record is
                // enabled.
                SetSocket(socket, data.Enable);
            }
            catch
            {
                // Any failure, including a failed reflection lookup, is rethrown as
                // ArgumentNullException naming the model. The original exception is not attached.
                throw new ArgumentNullException(modelname, "Create Socket is null");
            }
        }

        public void SetBasePack(basePack prBasePack)
        {
            // Copies protocol settings and the last command code field by field into this
            // instance's own pack. The heartbeat path uses this to update another controller's
            // pack without making the two share one object.
            pack.nBytesWrite = prBasePack.nBytesWrite;
            pack.PackIndex = prBasePack.PackIndex;
            pack.CardofPack = prBasePack.CardofPack;
            pack.CardNumInPack = prBasePack.CardNumInPack;
            pack.isEndDate = prBasePack.isEndDate;
            pack.isNameUtf8 = prBasePack.isNameUtf8;
            pack.isShowName = prBasePack.isShowName;
            pack.isCardorPIN = prBasePack.isCardorPIN;
            pack.Ver = prBasePack.Ver;
            pack.DoorTZLen = prBasePack.DoorTZLen;
            pack.ControlType = prBasePack.ControlType;
            pack.LastCmd = prBasePack.LastCmd;
        }

        public basePack GetBasePack()
        {
            return pack;
        }

        public TAbsTcpComm GetSocket()
        {
            return socket;
        }

        /// <summary>
        /// Receive entry point for the transport. It splits glued frames, joins fragments in
        /// byteRecvEvent, checks the end byte and checksum, and passes each complete frame to
        /// EventHandler while still holding recvLock. Handlers therefore run one at a time per
        /// instance.
        /// </summary>
        private void OnRecvEvent(string Serial,Byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {
            // Computes the declared frame length: 7 header bytes, plus the payload length in bytes
            // 5 and 6 (high byte first), plus 2 trailing bytes. For example, bytes 5 and 6 of 0
            // and 10 give 19. If the chunk is 9 bytes or shorter, or does not start with 2, the
            // whole chunk counts as one piece.
            int n = len > 9 && len <= buffRX.Length && buffRX[0] == 2 ? buffRX[5] * 256 + buffRX[6] + 9 : len;
            if (n < len) //一次收到多帧（粘包）时逐帧处理
            {
                // When one read holds more than one frame, the first frame is processed and the
                // remainder recursed on. For example, two 19-byte frames in a 38-byte read become
                // calls with 19 and 19 bytes.
                OnRecvEvent(Serial, buffRX.Take(n).ToArray(), n, remoteip, controllerTCPChanne);
                OnRecvEvent(Serial, buffRX.Skip(n).Take(len - n).ToArray(), len - n, remoteip, controllerTCPChanne);
                return;
            }
            lock (recvLock)
            {
                // The callback time for this serial is refreshed before any validation, so
                // fragments and rejected frames still count as traffic.
                DotNettyServer.TCPDataCallback.SetCallbackTime(Serial);


                // Clamps len so the copy loops never read past the array when the transport
                // reports more bytes than it delivered.
                if (buffRX.Length < len)
                {
                    len = buffRX.Length;
                }

                if (len <= 0)
                {
                    return;
                }

                // A chunk starting with 2 always begins a new frame and discards any partial frame
                // held so far.
                if (buffRX[0] == 2)
                {
                    byteRecvEvent = new byte[4096];
                    breIndex = 0;
                    if (len > byteRecvEvent.Length)
                    {
                        return;
                    }
                    for (int i = 0; i < len; i++)
                    {
                        byteRecvEvent[breIndex] = buffRX[i];
                        breIndex++;
                    }
                }
                else
                {
                    // A chunk without the start byte is appended only while a partial frame is
                    // pending. Otherwise it is ignored.
                    if (breIndex > 0)
                    {
                        if (breIndex + len > byteRecvEvent.Length)
                        {
                            byteRecvEvent = new byte[4096]; breIndex = 0;
                            return;
                        }
                        for (int i = 0; i < len; i++)
                        {
                            byteRecvEvent[breIndex] = buffRX[i];
                            breIndex++;
                        }
                    }
                }

                // Not even the 7-byte header is complete yet, so the method waits for more data.
                if (breIndex < 7)
                {
                    TestLog.SetLog("Recv:1");
                    return;
                }
                if (byteRecvEvent[0] != 2)
                {
                    TestLog.SetLog("Recv:2");
                    byteRecvEvent = new byte[4096]; breIndex = 0;
                    return;
                }

                int iTmpRecvLen = 0;
                // The full frame length is read from the header. A payload length of 300 (bytes 1
                // and 44) gives 300 + 9 = 309 bytes.
                iTmpRecvLen = byteRecvEvent[5] * 256 + byteRecvEvent[6];
                iTmpRecvLen = iTmpRecvLen + 7 + 2;

                if (iTmpRecvLen > byteRecvEvent.Length)
                {
                    byteRecvEvent = new byte[4096]; breIndex = 0;
                    return;
                }

                // The frame is still incomplete, so the bytes are kept until a later chunk
                // arrives.
                if (breIndex < iTmpRecvLen)
                {
                    TestLog.SetLog("Recv:3");
                    return;
                }

                byte[] buff = new byte[iTmpRecvLen];
                for(int i = 0; i < iTmpRecvLen; i++)
                {
                    buff[i] = byteRecvEvent[i];
                }

                // Bytes past the end of this frame are moved to the front of a fresh buffer as the
                // start of the next frame. They are processed only when more data arrives.
                if (breIndex > iTmpRecvLen)
                {
                    int tmplen = breIndex - iTmpRecvLen;

                    breIndex = 0;
                    byte[] bytetemp = new byte[4096];
                    for (int i = 0; i < tmplen; i++)
                    {
                        bytetemp[i] = byteRecvEvent[iTmpRecvLen + i];
                        breIndex++;
                    }

                    // A leftover that does not start with 2 cannot be a frame start and is
                    // discarded.
                    if (bytetemp[0] != 2)
                    {
                        bytetemp = new byte[4096]; breIndex = 0;
                    }
                    byteRecvEvent = bytetemp;
                }




                // A frame is accepted only if its last byte is 3 and pack.CheckSum agrees.
                // Otherwise the whole buffer is cleared and the failure logged with the serial.
                if (buff[iTmpRecvLen - 1] == 3 && pack.CheckSum(buff, iTmpRecvLen))
                {
                    EventHandler(Serial, buff, iTmpRecvLen, remoteip, controllerTCPChanne);
                }
                else
                {
                    byteRecvEvent = new byte[4096]; breIndex = 0;
                    TestLog.SetLog(Serial + "-Recv:6");
                }
            }
        }

        /// <summary>
        /// Routes a validated frame by the command code that pack.GetRecvCmd extracts. Any
        /// exception from a handler is logged here, so one bad frame does not break the receive
        /// path.
        /// </summary>
        protected virtual void EventHandler(string serial,byte[] BufferRX, int len, string remoteip, ITcp controllerTCPChanne)
        {
            try
            {
                switch (pack.GetRecvCmd(BufferRX))
                {
                    case ECmd.E_HEART: //0x56
                        HeartEventHandler(serial, BufferRX, len, remoteip, controllerTCPChanne);
                        break;

                    case ECmd.E_DO_DISP_BACK: //0x52
                        DispControlEventHandler(serial, BufferRX, len);
                        break;
                    case ECmd.E_DO_CARD_INFO: //0x53
                        ReadCardEventHandler(serial, BufferRX, len);
                        break;
                    case ECmd.E_ALARMINFO: //0x54
                        AlarmEventHandler(serial, BufferRX, len);
                        break;

                    case ECmd.E_DO_KEY_SEND_QR: //0x55
                        ReadQRCodeEventHandler(serial, BufferRX, len);
                        break;

                    case ECmd.E_DO_READ_SEND_CHINA: //0x58
                        ReadIdentityCardEventHandler(serial, BufferRX, len);
                        break;
                    case ECmd.E_DO_READ_SEND_CHINA_HISTORY: //0x59
                        ReadIdentityImageEventHandler(serial, BufferRX, len);
                        break;

                    case ECmd.C_DO_CARD_INFO:
                        ReadCardEventHandlerCloudC(serial, BufferRX, len);
                        break;

                    default:
                        //指令回应
                        APControl control = mediator.GetControlBySerial(serial);
                        // Any other code is treated as a reply to a command this server sent. If
                        // the controller's pack matches it to the last command, socket.ClearWait
                        // releases the sender waiting in SendAndReturn.
                        if (control.hardwareType.GetBasePack().IsLastCmdAck(BufferRX))
                        {
                            socket.ClearWait(serial);
                        }
                        break;
                }
            }
            catch (Exception pE)
            {
                BaseLog.SetLog(pE.ToString());
            }
        }

        /// <summary>
        /// Counts heartbeats whose controller clock was 20 s or more off. Heartbeats within 20 s do
        /// not reset it, so the three needed to trigger a time set need not be consecutive.
        /// </summary>
        int countHeartSetTime = 0;
        public virtual void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {

            try
            { 
            bool IsUpDataTimeonl = false;

            byte[] tx_buffer = new byte[2048];

            int TX_len = 0;
            RAcsEvent rAcsEvent = new RAcsEvent();

            bool bUnpackRet = false;
                // Frames of at least 59 bytes with 6 at offset 24 are decoded by the lift variant.
                // All other frames use the standard heartbeat layout. A failed decode ends
                // processing with no acknowledgement.
                if (len >= 59 && buffRX[24] == 6)
                    bUnpackRet = pack.unPackHeartEventLift(buffRX, out rAcsEvent);
                else
                    bUnpackRet = pack.unPackHeartEvent(buffRX, out rAcsEvent);

                if (!bUnpackRet)
                    return;

                APControl control = null;

                // An empty serial means the connection is not yet tied to a controller. The serial
                // is taken from the heartbeat, and the control's socket is bound to this TCP
                // channel and serial so later sends reach it.
                if (serial == "")
                {
                    serial = rAcsEvent.Serial;

                    control = mediator.GetControlBySerial(serial);

                    if (control.hardwareType == null)
                        return;

                    control.hardwareType.GetSocket().SetITcp(controllerTCPChanne);


                    control.hardwareType.GetSocket().SetSerial("", serial, "");
                }

                if (control == null)
                {
                    control = mediator.GetControlBySerial(serial);
                    if (control.hardwareType == null)
                        return;
                }

                // Pushes the settings just decoded into the controller's own pack, so commands
                // built for that controller use the reported version and flags.
                if (control.hardwareType != null)
                    control.hardwareType.SetBasePack(pack);

                // Clock drift is measured as server time minus the controller's reported time,
                // before any acknowledgement is sent.
                TimeSpan t = DateTime.Now - rAcsEvent.Datetime;
                onchange(0, rAcsEvent, "EventHandler");

                // Builds the default heartbeat acknowledgement in pack. It is sent only if no
                // pull-command acknowledgement replaces it below.
                pack.AckEvent((byte)ECmd.E_HEART, rAcsEvent.ReturnIndex, Convert.ToByte(rAcsEvent.Door), IsUpDataTimeonl);

                PullPublicParam.SetPullPublicParam(serial, pack.isEndDate, pack.isNameUtf8, pack.isShowName, pack.isCardorPIN);
                byte[] bytesAckHeart = null;

                // Heartbeats longer than 30 bytes carry command-status fields. Those fields let
                // ControllerPullCmdTask return an acknowledgement frame, which is sent instead of
                // the default one.
                if (len > 30)
                {
                    TCPData.RAcsStatus hstr = TCPData.TCPBufAndStruct.HeartStruct(buffRX, pack.ControlType);

                    bytesAckHeart = ControllerPullCmdTask.GetAckHeart(serial, hstr.IndexCmd, hstr.CmdOK);
                }

                if (bytesAckHeart != null)
                    SendAndReturn(serial, bytesAckHeart, 0);
                else
                    SendAndReturn(serial, GetTXBuffer(), 0);

                // After the third drifted heartbeat, the controller clock is set to server time
                // and the counter restarts.
                if (Math.Abs(t.TotalSeconds) >= 20)
                {
                    countHeartSetTime += 1;
                    if (countHeartSetTime >= 3)
                    {
                        // This half-second pause runs on the receive path while recvLock is held,
                        // so other frames for this instance wait meanwhile.
                        System.Threading.Thread.Sleep(500);
                        pack.SetTime(DateTime.Now);
                        tx_buffer = pack.CalcSum(ref TX_len);
                        byte[] bytevalid = new byte[TX_len];
                        Array.ConstrainedCopy(tx_buffer, 0, bytevalid, 0, TX_len);
                        SendAndReturn(serial, bytevalid, 0);
                        countHeartSetTime = 0;
                    }
                }
            }
            catch (Exception err)
            {

                WebSocketLog.SetLog("心跳解包2：" + err.ToString());
            }

        }

        public virtual void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
            try
            {
                bool IsUpDataTimeonl;
                RAcsEvent rAcsEvent = new RAcsEvent();
                pack.unPackReadEvent(buffRX, out rAcsEvent);
                rAcsEvent.Serial = serial;

                IsUpDataTimeonl = false;

                Byte AckRelay = rAcsEvent.Reader; //门及读卡器号

                APControl control;
                control = mediator.GetControlBySerial(rAcsEvent.Serial);
                // Card events from a busy control are dropped without an acknowledgement.
                if (control.isBusy)
                {
                    return;
                }

                MTmpCardEvent tmpCardEvent = new MTmpCardEvent();
                tmpCardEvent.Serial = rAcsEvent.Serial;
                tmpCardEvent.CardNo = rAcsEvent.CardNo;
                tmpCardEvent.EventTime = rAcsEvent.Datetime.ToString("yyyy-MM-dd HH:mm:ss.fff");
                tmpCardEvent.EventType = rAcsEvent.EventType;
                tmpCardEvent.Reader = rAcsEvent.Reader;
                tmpCardEvent.DoorIndex = rAcsEvent.Door;
                tmpCardEvent.GESD = rAcsEvent.GESDValue;
                // The event is stored through CardEventRecordHandle. If it is not added, the
                // acknowledgement carries the bitwise complement of ReturnIndex, so an index of 5
                // becomes 250.
                bool IsAdd = WebServer.CardEventRecord.CardEventRecordHandle.Add(tmpCardEvent, false);
                if (!IsAdd)
                {
                    rAcsEvent.ReturnIndex = (byte)~rAcsEvent.ReturnIndex;
                }

                pack.AckEvent((byte)ECmd.E_DO_CARD_INFO, rAcsEvent.ReturnIndex, AckRelay, IsUpDataTimeonl);
                SendAndReturn(serial, GetTXBuffer(), 0);
            }
            catch(Exception pE)
            {
                WebSocketLog.SetLog("函数ReadCardEventHandler:" +pE.Message);
            }
        }

        public virtual void ReadCardEventHandlerCloudC(string serial, byte[] buffRX, int len)
        {
        }

        public void QueueOnEventStop()
        {

        }

        /// <summary>
        /// Concatenates bytes as hex without separators, so bytes 02 and 0A give "020A". A null
        /// array gives an empty string.
        /// </summary>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

        public virtual void AlarmEventHandler(string serial, byte[] buffRX, int len)
        {
            try
            {
                RAcsEvent rAcsEvent = new RAcsEvent();

                pack.unPackAlarmEvent(buffRX, out rAcsEvent);
                bool IsUpDataTimeonl = false;
                rAcsEvent.Serial = serial;
                // The acknowledgement relay byte is reader plus door. For example, reader 1 and
                // door 2 give 3.
                byte AckRelay = (byte)(rAcsEvent.Reader + (byte)rAcsEvent.Door);
                pack.AckEvent((byte)ECmd.E_ALARMINFO, rAcsEvent.ReturnIndex, AckRelay, IsUpDataTimeonl);

                //发送命令应答
                byte[] TX_Buffer = GetTXBuffer();
                SendAndReturn(serial, TX_Buffer, 0);


                // The acknowledgement goes out first. The alarm callback then runs on the thread
                // pool so it does not hold recvLock.
                Task.Factory.StartNew(() =>
                {
                    onalarm(serial, rAcsEvent.Datetime, Convert.ToByte(rAcsEvent.Door), rAcsEvent.EventType, rAcsEvent.Reader);
                });



                string UIMessage = "";
                string UIMessageTitle = "";
                string UIMessageContent = "";


                APControl control = mediator.GetControlBySerial(rAcsEvent.Serial);
                // Door data is filled in before the switch, which reads DoorName from the event
                // for some messages. The door index passed is one below the reported door number.
                MemoryTBHandle.VDoor.SetDoorData(ref rAcsEvent, rAcsEvent.Serial, rAcsEvent.Door - 1, mediator);


                switch (rAcsEvent.EventType)
                {
                    case EVENT.PC_FIRE_ALARM:

                        FireSendMailTask.FireSendMail();
                        // The area alarm is raised only for fire events stamped less than 30 s
                        // before now, so a fire alarm reported late does not trigger it.
                        if (DateTime.Now < rAcsEvent.Datetime.AddSeconds(30))
                        {
                            Task.Factory.StartNew(() =>
                            {
                                AreaAlarmHandle.SendAreaAlarm(control.Data.ControlID, control.Data.AreaID);
                            });
                        }
                        // Each alarm class shows a UI message only when its configuration switch
                        // is nonzero. UIMessageContent records which switch applied.
                        if (GlobalAPConfig.UIMessage.DataModel.AlarmMessage5 != 0)
                        {
                            UIMessage = "火警";
                            UIMessageTitle = control.Data.Name;
                            UIMessageContent = "5";
                        }
                        break;
                    case EVENT.PC_DOOR_ALARM:
                        BaseTask.BaseAlarmTask.AlarmHandle(control.Data, rAcsEvent.EventType);
                        if (GlobalAPConfig.UIMessage.DataModel.AlarmMessage2 != 0)
                        {
                            UIMessage = Language.Current.AlarmMessage2;
                            UIMessageTitle = rAcsEvent.DoorName;
                            UIMessageContent = "2";
                        }
                        break;
                    case EVENT.PC_DOOR_OPENALARM:
                    case EVENT.PC_DOOR_FORCE:
                        BaseTask.BaseAlarmTask.AlarmHandle(control.Data, rAcsEvent.EventType);
                        if (GlobalAPConfig.UIMessage.DataModel.AlarmMessage3 != 0)
                        {
                            UIMessage = Language.Current.AlarmMessage3;
                            UIMessageTitle = control.Data.Name;
                            UIMessageContent = "3";
                        }
                        break;
                    // These event codes share the AlarmMessage4 switch and text.
                    case 57:
                    case 65:
                    case 90:
                    case 91:
                    case 92:
                    case 93:
                    case 97:
                    case 98:
                        if (GlobalAPConfig.UIMessage.DataModel.AlarmMessage4 != 0)
                        {
                            UIMessage = Language.Current.AlarmMessage4;
                            UIMessageTitle = rAcsEvent.DoorName;
                            UIMessageContent = "4";
                        }
                        break;
                    default:

                        break;
                }

                // An empty UIMessage means no message was enabled for this event, so nothing is
                // shown.
                if (UIMessage != "")
                {
                    mediator.ShowUIMessage(UIMessage, UIMessageTitle, rAcsEvent.Serial, control.Data.IP, UIMessageContent);
                }

            }
            catch (Exception)
            {

            }



        }

        public virtual void DispControlEventHandler(string serial, byte[] buffRX, int len)
        {


            RAcsEvent rAcsEvent = new RAcsEvent();

            pack.unPackDispBackPass(buffRX, out rAcsEvent);
            rAcsEvent.Serial = serial;
            //发送命令应答
            pack.AckEvent((byte)ECmd.E_DO_DISP_BACK, rAcsEvent.ReturnIndex);

            //发送命令应答
            byte[] TX_Buffer = GetTXBuffer();
            SendAndReturn(serial, TX_Buffer, 0);

            // Synchronized reports carry split status and time-sync values, and those go to the
            // time-sync setter. Otherwise only the single status is stored.
            if (rAcsEvent.IsSync)
            {

                ControllerAddDistribute.SetCardStatusTimeSync(rAcsEvent.Serial, rAcsEvent.CardIndex, rAcsEvent.CardStatusL, rAcsEvent.CardStatusH, rAcsEvent.TimeSync, rAcsEvent.CardNtSync);
            }
            else
            {
                ControllerAddDistribute.SetCardStatus(rAcsEvent.Serial, rAcsEvent.CardIndex, rAcsEvent.CardStatus);
            }
        }

        public virtual void ReadQRCodeEventHandler(string serial, byte[] buffRX, int len)
        {
            byte Response = 0;
            bool Success = true;
            bool bLock = false;


            RAcsEvent rAcsEvent = new RAcsEvent();

            if ((rAcsEvent.Reader & 1) == 1)
                rAcsEvent.EventType = EVENT.PC_CARD_OUT;
            else
                rAcsEvent.EventType = EVENT.PC_CARD_IN;

            pack.unPackQRCode(out rAcsEvent);
            rAcsEvent.Serial = serial;


            Response = 0;

            byte Reader = rAcsEvent.Reader; //读卡器不变
            // The read-card callback decides the reader and lock values echoed in the
            // acknowledgement. The response byte sent is always 0.
            onreadcard(rAcsEvent, out Reader, out bLock);

            pack.AckEvent((byte)ECmd.E_DO_KEY_SEND_QR, Response, Reader, bLock);

            //发送命令应答
            byte[] TX_Buffer = GetTXBuffer();
            SendAndReturn(serial, TX_Buffer, 0);
        }

        //0x58
        public virtual void ReadIdentityCardEventHandler(string serial, byte[] buffRX, int len)
        {
            byte Response = 0;
            byte[] UID = new byte[4];
            bool Success = true;
            bool isAddOK = false;

            RChinaCard rAcsEvent;
            rAcsEvent = new RChinaCard();
            // The acknowledgement goes out only if decoding succeeds and the onreadchina callback
            // reports Success. isAddOK is sent as the acknowledgement's last argument. If no
            // handler is subscribed, the invocation throws and the catch swallows it, so no reply
            // is sent.
            bool ret = pack.unPackIdentityCard(buffRX, ref rAcsEvent);
            Response = 0; //非法卡 0指示灯红 0声音 电控锁没反应 关闯没锁
            rAcsEvent.SerialNo = serial;

            if (ret)
            {
                try
                {
                    onreadchina(serial, rAcsEvent.Datetime, rAcsEvent.Event, rAcsEvent.Reader, rAcsEvent.Name, rAcsEvent.Sex, rAcsEvent.Nation, rAcsEvent.Birthday, rAcsEvent.Address, rAcsEvent.Card, rAcsEvent.Dept
                    , rAcsEvent.DateFrm, rAcsEvent.DateTo, rAcsEvent.Photo, out isAddOK, out Success);
                    if (Success)
                    {
                        pack.AckEvent((byte)ECmd.E_DO_READ_SEND_CHINA, Response, rAcsEvent.Reader, isAddOK);
                        SendAndReturn(serial, GetTXBuffer(), 0);
                    }
                }
                catch (Exception)
                {
                }
            }

            return;
        }

        // 0X59
        public virtual bool ReadIdentityImageEventHandler(string serial, byte[] buffRX, int len)
        {
            bool bAck = false;
            bool bLock = false;

            // The decoded card is read from pack.ChinaCardEvent, not from the frame. The reply
            // reuses the 0x58 command code and is sent only when the callback's second out value
            // is true. The method returns true in every case.
            if (pack.unPackIdentityImage(buffRX))
            {
                bAck = false;
                bLock = false;
                RChinaCard rAcsEvent = pack.ChinaCardEvent;
                onreadchina(serial, rAcsEvent.Datetime, rAcsEvent.Event, rAcsEvent.Reader, rAcsEvent.Name, rAcsEvent.Sex, rAcsEvent.Nation, rAcsEvent.Birthday, rAcsEvent.Address, rAcsEvent.Card, rAcsEvent.Dept
                , rAcsEvent.DateFrm, rAcsEvent.DateTo, rAcsEvent.Photo, out bAck, out bLock);

                if (bLock)
                {
                    pack.AckEvent((byte)ECmd.E_DO_READ_SEND_CHINA, (byte)0, pack.ChinaCardEvent.Reader, bAck);
                    SendAndReturn(serial, GetTXBuffer(), 0);
                }
            }

            return true;
        }

        /// <summary>
        /// Serializes the frame last built in pack through CalcSum, trims it to the reported
        /// length, and logs it as hex before returning it.
        /// </summary>
        protected byte[] GetTXBuffer()
        {
            byte[] TX_Buffer = new byte[2048];

            int TX_count = 0;

            TX_Buffer = pack.CalcSum(ref TX_count);
            byte[] bytevalid = new byte[TX_count];
            Array.ConstrainedCopy(TX_Buffer, 0, bytevalid, 0, TX_count);
            string Hex = ToHexString(bytevalid, TX_count);
            APExternal.Debug("THardwareType", "Server", "TcpSend", Hex);
            return bytevalid;
        }
        /// <summary>
        /// Same as the overload above, but also passes the frame length back to the caller through
        /// TX_len.
        /// </summary>
        protected byte[] GetTXBuffer(ref int TX_len)
        {
            byte[] TX_Buffer = new byte[2048];

            TX_Buffer = pack.CalcSum(ref TX_len);
            byte[] bytevalid = new byte[TX_len];
            Array.ConstrainedCopy(TX_Buffer, 0, bytevalid, 0, TX_len);
            string Hex = ToHexString(bytevalid, TX_len);
            APExternal.Debug("THardwareType", "Server", "TcpSend", Hex);
            return bytevalid;
        }
        /// <summary>
        /// Formats the first len bytes as space-separated hex with a length suffix. For example,
        /// bytes 02 and 0A give "02 0A  len=2".
        /// </summary>
        string ToHexString(byte[] bytes, int len)
        {
            string str = string.Empty;
            if (bytes != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < len; i++)
                {
                    sb.Append(bytes[i].ToString("X2"));
                    sb.Append(" ");
                }
                str = sb.ToString();
            }
            return str + " len=" + len;
        }

        public void SetDispBack(OnDispPassBack back)
        {
            ondisppassback += back;
        }

        /// <summary>
        /// An empty serial is ignored. Otherwise a status change is raised with an event that holds
        /// only the serial.
        /// </summary>
        public void OnDisconnect(string serial)
        {
            if (string.IsNullOrEmpty(serial))
                return;
            RAcsEvent rAcsEvent = new RAcsEvent();
            rAcsEvent.Serial = serial;
            onchange(0, rAcsEvent, "EventHandler");
        }

        /// <summary>
        /// The receive handler is subscribed only when isStart is true. A socket set with false
        /// stays stopped and delivers nothing to OnRecvEvent.
        /// </summary>
        public virtual void SetSocket(TAbsTcpComm vSocket, bool isStart)
        {
            socket = vSocket;
            if (isStart)
            {
                socket.Start();
                socket.OnRecvEvent += new TOnReceive(OnRecvEvent);
            }
        }

        public  virtual void SetOEMCode(int code)
        {
            pack.SetOEMCode(code);
        }

        public virtual bool HasTcpObj()
        {
            return true;
        }

        public virtual void GetTZ(ref RDoorTZData data)
        {
            // TZ[0] is split into two bytes. For example, 0x0302 gives TZ1 = 0x02 and TZ2 = 0x03.
            data.TZ1 = Convert.ToByte((data.TZ[0] & 0xff));
            data.TZ2 = Convert.ToByte((data.TZ[0] >> 8) & 0xff);


            return;
        }

        /// <summary>
        /// Models override these. The base returns 0 for the door count, control type and time
        /// zones per door.
        /// </summary>
        public virtual byte GetDoorNumofControl()
        {
            return 0;
        }
        public virtual byte GetControlType()
        {
            return 0;
        }
        public virtual byte DoorTZNumOfController()
        {
            return 0;
        }


        public virtual bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            // Every download command first checks IsBusy. The base version returns false, so only
            // overrides can block a send.
            if (IsBusy())
            {
                ControllerLog.SetLog("AddCard:由于IsBusy判断为当前设备繁忙 所以下载失败");
                return false;
            }

            pack.AddCard(vEmp, TZ, Status); //控制器时区内0-3时间段 1-4真实时间段

            return SendAndReturn(serial, GetTXBuffer(), 400); //下载不在延时中
        }

        /// <summary>
        /// Builds the add-card frame without a busy check and without sending it. The caller gets
        /// the bytes and their length.
        /// </summary>
        public virtual byte[] GetAddCardData(string serial, REmpDownload vEmp, byte[] TZ, byte Status, ref int byteLen)
        {
            pack.AddCard(vEmp, TZ, Status); //控制器时区内0-3时间段 1-4真实时间段

            return GetTXBuffer(ref byteLen); //下载不在延时中
        }

        public virtual bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            if (IsBusy())
                return false;
            bool ret = false;
            int iNo = CardIndex;

            // pack.CheckCardNumInPack rejects the batch before the card is added, and the failure
            // is logged with the employee and index.
            if (!pack.CheckCardNumInPack())
            {
                String strLog = "EmployeeName:" + vEmp.EmployeeName + "CardIndex: " + iNo.ToString() + "TcpErr_DataErr";
                APExternal.Error("THardwareType", "Server", "AddCards", strLog);
                return false;
            }


            ret = pack.AddCards(CardIndex, vEmp, TZ, Status); //控制器时区内0-3时间段 1-4真实时间段
            if (isLastRecord) pack.BufferTX[10] = 1; //末包标志（同 TcpBaseData.AddCards）

            // The frame is sent when pack.AddCards reports it ready or when this is the last
            // record. isSend tells the caller a send happened.
            if (ret || isLastRecord)
            {
                isSend = true;
                ret = SendAndReturn(serial, GetTXBuffer(), 1500);
                return ret;
            }

            // The card was only added to the pending batch. Nothing was sent yet, and the call
            // still counts as success.
            return true;
        }


        public virtual bool AddHoliday(string serial, byte Index, DateTime frmdate, DateTime todate)
        {
            if (IsBusy())
                return false;

            //低字节时区
            pack.AddHoliday(Index, frmdate, todate);
            return SendAndReturn(serial, GetTXBuffer(), 100); //下载不在延时中
        }

        public virtual bool ResetGroupCardState(string serial, Byte group)
        {
            if (IsBusy())
                return false;
            pack.ResetGroupCardState(group);

            return SendAndReturn(serial, GetTXBuffer(), 100); //下载不在延时中
        }

        public virtual bool AddTimeZone(string serial, byte Door, RDoorTZ tz)
        {
            if (IsBusy())
                return false;


            //低字节时区
            pack.AddTimeZone(Door, tz);
            return SendAndReturn(serial, GetTXBuffer(), 100); //下载不在延时中
        }



        public virtual bool ClearAllCards(string serial)
        {
            if (IsBusy())
                return false;

            pack.ClearAllCards();
            return SendAndReturn(serial, GetTXBuffer(), 1000); //下载不在延时中
        }


        public virtual bool CloseDoor(RController Data, byte Door)
        {
            if (IsBusy())
                return false;

            pack.Closedoor(Door);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 50);
        }

        public virtual bool CloseDoors(RController Data, byte doors)
        {
            bool ret = false;

            // Sends the command for doors 0 to doors - 1 and returns true if any one succeeded. A
            // door count of 0 returns false.
            for (byte i = 0; i < doors; ++i)
                ret |= CloseDoor(Data, i);

            return ret;
        }

        public virtual bool LockDoors(RController Data, byte doors, bool Lock)
        {
            bool ret = false;

            for (byte i = 0; i < doors; ++i)
                ret |= LockDoor(Data, i, Lock);

            return ret;
        }

        public virtual bool DelCard(string serial, UInt16 Index)
        {
            if (IsBusy())
                return false;

            pack.DelCard(Index);
            return SendAndReturn(serial, GetTXBuffer(), 200);
        }

        public virtual bool DelHoliday(string serial)
        {
            if (IsBusy())
                return false;

            pack.DelHoliday();
            return SendAndReturn(serial, GetTXBuffer(), 100); //下载不在延时中
        }

        public virtual bool DelTimeZone(string serial, byte Door)
        {
            if (IsBusy())
                return false;

            pack.DelTimeZone(Door);
            return SendAndReturn(serial, GetTXBuffer(), 100); //下载不在延时中
        }



        public virtual bool LockDoor(RController Data, byte Door, bool Lock)
        {
            if (IsBusy())
                return false;

            pack.LockDoor(Door, Lock);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 50);
        }

        public virtual bool Opendoor(RController Data, byte Door)
        {
            if (IsBusy())
                return false;

            pack.Opendoor(Door);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 500);
        }

        public virtual bool OpenDoorLong(RController Data, byte Door)
        {
            if (IsBusy())
                return false;

            pack.OpenDoorLong(Door);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 50);
        }

        public virtual bool Opendoors(RController Data, byte doors)
        {
            bool ret = false;
            for (byte i = 0; i < doors; ++i)
                ret |= Opendoor(Data, i);
            return ret;
        }

        public virtual bool OpenDoorsLong(RController Data, byte doors)
        {
            bool ret = false;
            for (byte i = 0; i < doors; ++i)
                ret |= OpenDoorLong(Data, i);
            return ret;
        }

        public virtual bool Reset(string serial)
        {
            if (IsBusy())
                return false;

            pack.Reset();
            // Reset waits up to the longest delay passed in this class, 3000.
            bool ret = SendAndReturn(serial, GetTXBuffer(), 3000);

            return ret;
        }

        public virtual bool Restart(string serial)
        {
            if (IsBusy())
                return false;

            pack.Restart();
            bool ret = SendAndReturn(serial, GetTXBuffer(), 100);

            return ret;
        }

        public virtual void Disconnect(string serial)
        {
            try
            {
                // Errors from stopping the socket are swallowed, so Disconnect never throws.
                if (socket != null)
                {
                    socket.Stop(serial);
                }
            }
            catch
            { }
        }


        public virtual bool SetAlarm(RController Data, bool AClose, bool ALong)
        {
            if (IsBusy())
                return false;

            pack.SetAlarm(AClose, ALong);
            return SendAndReturn(Data.Serial, GetTXBuffer(), 50);
        }

        public virtual bool SetCardStatus(string serial, UInt16 Index, byte status)
        {
            if (IsBusy())
                return false;

            pack.SetCardStatus(Index, status);

            return SendAndReturn(serial, GetTXBuffer(), 200);
        }

        public virtual bool SetControl(RController Data)
        {
            if (IsBusy())
                return false;

            pack.SetControl(Data);

            return SendAndReturn(Data.Serial, GetTXBuffer(), 100);
        }

        public virtual bool SetDoor(RController Data, RDoor door)
        {
            if (IsBusy())
                return false;

            pack.SetDoor(door);

            return SendAndReturn(Data.Serial, GetTXBuffer(), 100);
        }

        public virtual bool SetFire(RController Data, bool AClose, bool ALong)
        {
            if (IsBusy())
                return false;

            pack.SetFire(AClose, ALong);

            return SendAndReturn(Data.Serial, GetTXBuffer(), 50);
        }

        public virtual bool SetPass(string serial, byte Door, byte Reader, bool Pass, byte all = 0, byte Groups = 0)
        {
            if (IsBusy())
                return false;

            pack.SetPass(Door, Reader, Pass, all, Groups);

            return SendAndReturn(serial, GetTXBuffer(), 50);
        }

        public virtual bool SetTime(string serial, DateTime datetime)
        {
            if (IsBusy())
                return false;

            pack.SetTime(datetime);

            return SendAndReturn(serial, GetTXBuffer(), 100);
        }

        public virtual void AddDoorStatus(ref List<Hashtable> data, byte DoorStatus, bool Online)
        {
            // Edits the caller's hashtables in place, copying id into idoor and adding status and
            // online fields.
            for (int i = 0; i < data.Count; ++i)
            {
                Hashtable ht = data[i];
                ht["idoor"] = ht["id"];
                ht["DoorStatus"] = DoorStatus;
                ht["Online"] = Online;
                data[i] = ht;
            }
        }

        public virtual List<Hashtable> AddDoorStatus(List<Hashtable> data, byte DoorStatus, bool Online)
        {
            // Builds new hashtables with only the listed fields and leaves the inputs unchanged. A
            // row without id or DoorName throws on ToString.
            List<Hashtable> temp = new List<Hashtable>();
            Hashtable ht;
            for (int i = 0; i < data.Count; ++i)
            {
                ht = new Hashtable();
                Hashtable existedHT = data[i];
                ht["idoor"] = existedHT["id"].ToString();
                ht["DoorStatus"] = DoorStatus;
                ht["Online"] = Online;
                ht["DoorName"] = existedHT["DoorName"].ToString();
                ht["ControlID"] = APExternal.ToString(existedHT["ControlID"]);
                ht["DoorAddress"] = APExternal.ToInt(existedHT["DoorAddress"]);
                ht["Serial"] = APExternal.ToString(existedHT["Serial"]);
                ht["Type"] = APExternal.ToString(existedHT["Type"]);
                temp.Add(ht);
            }

            return temp;
        }

        protected virtual bool IsBusy()
        {
            return false;
        }
        /// <summary>
        /// Common send path for every command and reply. It reads the command byte, optionally
        /// encrypts, rejects frames under 7 bytes, and passes the delay and a wait flag to the
        /// socket. It returns false when no socket is set.
        /// </summary>
        protected virtual bool SendAndReturn(string serial, byte[] TX, int delay)
        {
            if (socket != null)
            {
                // The command code at offset 2 is read before encryption changes the bytes. Frames
                // of 2 bytes or fewer use 0.
                byte cmd = TX.Length > 2 ? TX[2] : (byte)0;
                if (GlobalAPConfig.TcpAes.DataModel.IsOpen == 1)
                {
                    TX = GlobalData.dataEncryption.Encrypt(TX, GlobalAPConfig.TcpAes.DataModel.AesKey, TX.Length);
                }
                if (TX.Length < 7)
                {
                    return false;
                }
                else
                {
                    bool wait = true;

                    // Codes 82 to 86, 88 and 89 match the event commands handled in EventHandler,
                    // so their replies are sent without waiting for an answer. Code 231 is also
                    // sent without waiting.
                    if ((cmd >= 82 && cmd <= 86) || cmd == 88 || cmd == 89 || cmd == 231)
                        wait = false;

                    bool ret = socket.SendAndReturn(serial, TX, delay, wait);

                    return ret;
                }
            }
            return false;
        }

        public virtual int InsertDoor(int hardwareid, Hashtable Controller, APControl aPControl)
        {
            return WebServer.DALHardware.InsertDoor(hardwareid, Controller, aPControl);
        }
        public virtual void BatchAddDoor(APControl hardware)
        {
            return;
        }
        public virtual void UpdateDoor(Hashtable Door, int doorid, string DoorName)
        {
            // Only the Door table is passed on. doorid and DoorName are not used here.
            WebServer.DALHardware.UpdateDoor(Door);
        }

        public virtual string GetDoor(Hashtable data)
        {
            // A missing DoorID becomes an empty string before the lookup. The result is encoded
            // before it is returned.
            string layoutId = APExternal.ToString(data["DoorID"], "");
            return APExternal.Encode(DALHardware.GetDoor(layoutId));
        }

        public virtual string GetDoorName(string p, int Reader = 0)
        {
            return p;
        }
        /// <summary>
        /// Raw test data goes through SendAndReturn, so encryption, the length check and the wait
        /// rules all apply.
        /// </summary>
        public virtual void TestSendData(string serial, byte[] data)
        {
            if (socket != null)
            {
                SendAndReturn(serial, data, 200);
            }

        }
    }

}
