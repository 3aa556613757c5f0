/*
 * Handles two families of cloud TCP controllers. APTcpCloudB (type 36) answers heartbeats and card
 * reads. A heartbeat can bind an unknown channel to its controller, resync the device clock,
 * report status, and reply with either a queued command or a plain command-86 acknowledgement. A
 * card read is decoded into a Hashtable, sent to HttpCardHandle.PostCard, and answered with a
 * fixed-layout reply built from the decision. APTcpCloudC (type 37) swaps in its own packer and
 * stores card reads as event records, acknowledged with command 83. It can also push a card-status
 * time sync, and it reuses the B decision flow with reply command 87. Each reply is assembled in
 * the shared msdh builder: SetCommand, then AddData calls, then GetAllData.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using WebServer.CardEventRecord;
using WebServer.Controller.TcpHandle;
using WebServer.ControllerDistribute;
using WebServer.HttpCard.BaseHandle;
using static WebServer.APTcpCloudB;

namespace WebServer
{
    //云设备C
    public class APTcpCloudC : APTcpCloudB
    {


        /// <summary>
        /// 云设备C
        /// </summary>
        /// <param name="mediator"></param>
        /// <param name="onchange"></param>
        /// <param name="onalarm"></param>
        /// <param name="onreadcard"></param>
        public APTcpCloudC(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard) : base(mediator, onchange, onalarm, onreadcard)
        {
            // The base constructor has already set a CloudB packer, and this line replaces it, so
            // every unpack in this class uses the CloudC format.
            pack = new basePackCloudC(mediator);
        }


        public override byte GetDoorNumofControl()
        {
            return 1;
        }

        public override byte GetControlType()
        {
            return 37;
        }

        public override byte DoorTZNumOfController()
        {
            return 16;
        }
        /// <summary>
        /// 刷卡
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="buffRX"></param>
        /// <param name="len"></param>
        public override void ReadCardEventHandlerCloudC(string serial, byte[] buffRX, int len)
        {
            ReadCardEventB(serial, buffRX, len);
        }
        //刷卡事件处理
        public override void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
            int reminder = 0;
            CloudC_RTCPCardData RTCPCardData = pack.unPackReadEventCloudC(buffRX, ref reminder);
            MTmpCardEvent mtmpCardEvent = new MTmpCardEvent();

            mtmpCardEvent.Serial = serial;
            // For data types 1, 6, 9 and 26, the identifier comes from DataValue. Every other type
            // uses CardNo.
            switch (RTCPCardData.DataType)
            {
                case 1:
                case 6:
                case 9:
                case 26:
                    mtmpCardEvent.CardNo = RTCPCardData.DataValue;
                    break;
                
                default:
                    mtmpCardEvent.CardNo = RTCPCardData.CardNo;
                    break;
            }
            // Type 26 is folded into 6 only after the identifier is chosen, so the stored
            // HttpEventType is 6.
            if (RTCPCardData.DataType == 26)
            {
                RTCPCardData.DataType = 6;
            }
            // The event time is stored to the millisecond as text.
            mtmpCardEvent.EventTime = RTCPCardData.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            mtmpCardEvent.EventType = RTCPCardData.EventType;
            mtmpCardEvent.HttpEventType = RTCPCardData.DataType;
            mtmpCardEvent.Reader = RTCPCardData.Reader;
            mtmpCardEvent.DoorIndex = RTCPCardData.DoorIndex;
            if (RTCPCardData.Esd != null)
            {
                Hashtable esdEvent = new Hashtable();
                DALEvent.SetESDValues(esdEvent, RTCPCardData.Esd);
                mtmpCardEvent.ESD = APExternal.Encode(esdEvent);
            }

            bool isSaved = CardEventRecordHandle.Add(mtmpCardEvent, false);
            if (!isSaved)
            {
                // If the record was not saved, the acknowledgement carries the bitwise complement
                // of the record number. For example, 5 (0x05) becomes 250 (0xFA), so the reply no
                // longer matches the received number.
                RTCPCardData.RecordNumber = (byte)~RTCPCardData.RecordNumber;
            }
            // The acknowledgement goes out before the card-state check, whether or not the save
            // succeeded.
            msdh.SetCommand(83);
            msdh.AddData(RTCPCardData.RecordNumber);
            SendAndReturn(serial, msdh.GetAllData());
            // All of bits 0, 4 and 6 (mask 81, 0x51) must be set. For example, 0x51 and 0xFF pass,
            // but 0x50 does not.
            if ((RTCPCardData.CardState & 81) == 81)
            {
                // The data type picks the employee lookup key. Type 0 uses CardNo, types 1 and 9
                // use QRCode only when the packet's CardNo is not blank, and type 6 uses
                // PersonCode. Any other type ends the handler.
                string keyName = "";
                switch (RTCPCardData.DataType)
                {
                    case 0:
                        keyName = "CardNo";
                        break;
                    case 1:
                    case 9:
                        if (RTCPCardData.CardNo.Trim() != "")
                        {
                            keyName = "QRCode";
                        }
                        break;
                    case 6:
                    case 26:
                        keyName = "PersonCode";
                        break;
                    default:
                        break;
                }
                if (keyName == "")
                {
                    return;
                }
                // The lookup uses the identifier stored on the event, which for types 1 and 9 is
                // DataValue rather than the CardNo tested above.
                Hashtable empInfo = MemoryTBHandle.VEmployee.GetEmployeeByCode(keyName, mtmpCardEvent.CardNo, true);
                if (empInfo == null || empInfo.Count == 0)
                {
                    return;
                }
                //补卡
                RTCPCardData.CardStateTimeSync = A6Time(RTCPCardData.EventTime);
                // The card slot is EmployeeID minus one, so EmployeeID 12 targets slot 11.
                // EmployeeID 0 gives "-1", which ushort.Parse rejects with an exception.
                ControllerAddDistribute.SetCardStatusTimeSync(serial, ushort.Parse((APExternal.ToInt(empInfo["EmployeeID"]) - 1).ToString()), RTCPCardData.CardState, 0, RTCPCardData.CardStateTimeSync, new byte[5]);
            }
        }
        //时分秒时区
        private byte[] A6Time(DateTime time)
        {
            byte[] timeA6 = new byte[4];
            byte second = Convert.ToByte(time.Second);//6
            byte minutes = Convert.ToByte(time.Minute);//6
            byte hour = Convert.ToByte(time.Hour);//5
            byte day = Convert.ToByte(time.Day);//5
            byte month = Convert.ToByte(time.Month);//4
            Int32 tmpYear = time.Year;
            if (tmpYear > 2000)
            {
                tmpYear -= 2000;
            }
            byte year = Convert.ToByte(tmpYear);//6

            byte a_Minutes = Convert.ToByte((minutes & 0x3f));
            byte a_Hour = Convert.ToByte((hour & 0x1f));
            byte a_Day = Convert.ToByte((day & 0x03));
            byte b_Day = Convert.ToByte((day & 0x1c));
            byte c_Day = Convert.ToByte((day & 0x0f));

            byte a_Year = Convert.ToByte((year & 0x0f));

            byte first = 0;
            byte two = 0;
            byte three = 0;
            byte four = 0;
            first = second;//低6 秒
            two |= a_Minutes;//2-5
            two |= Convert.ToByte(a_Day << 6);//6-7
            three |= a_Hour;//0-5时
            three |= Convert.ToByte(b_Day << 3);//3-5
            four |= c_Day;//0-3天
            four |= Convert.ToByte(a_Year << 4);//4-7

            timeA6[0] = first;//秒5.... 高两位在下个字节
            timeA6[1] = two;//分钟4.. 天高两位在自己
            timeA6[2] = three;//小时4...日高3-5位在自己
            timeA6[3] = four;//天高四位...年4
            return timeA6;
        }

        /// <summary>
        /// This hook only changes the reply command, to 87, for card replies built by
        /// ReadCardEventB.
        /// </summary>
        protected override void SetCommandReadCardEventB()
        {
            msdh.SetCommand(87);
        }

        /// <summary>
        /// Reports success without sending any settings to the device.
        /// </summary>
        public override bool SetControl(RController Data)
        {
            return true;
        }
    }
    //云设备B
    public class APTcpCloudB : SingleChannelType
    {

        #region 结构

        /// <summary>
        /// Pack = 1 with sequential layout keeps the fields at their wire offsets. The header runs
        /// to byte 50, where the 2048-byte Value payload begins, for 2098 bytes in all. What Value
        /// holds depends on DataType.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CloudB_RTCPCardData
        {
            public byte stx;
            public byte temp;
            public byte cmd;
            public byte addr;
            public byte door;
            public ushort len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Serial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] ID;
            public byte Reader;
            public byte Penal;
            public UInt32 Data;
            public byte DataType;//6为身份证
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] DateTime;
            public UInt32 Card;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2048)]
            public byte[] Value;
        }

        /// <summary>
        /// The text form of an identity card, filled by TcpDataAlgorithm.GetChinaCard.
        /// ReadCardEventB then sets PhotoBase64.
        /// </summary>
        public struct CloudB_RChinaCard
        {
            public string Name;
            public string Sex;
            public string Nation;
            public string Birthday;
            public string Address;
            public string Card;
            public string Dept;
            public string DateFrm;
            public string DateTo;
            public string PhotoBase64;
        }

        /// <summary>
        /// The decoded CloudC card event. The C handler rewrites DataType, RecordNumber and
        /// CardStateTimeSync in place before they are used.
        /// </summary>
        public class CloudC_RTCPCardData
        {
            public string CardNo { get; set; }
            public DateTime EventTime { get; set; }
            public int EventType { get; set; }
            public int DoorIndex { get; set; }
            public byte RecordNumber { get; set; }
            public int DataType { get; set; }
            public string DataValue { get; set; }
            public int Reader { get; set; }
            public byte CardState { get; set; }
            public byte[] CardStateTimeSync { get; set; }
            public APEsd Esd { get; set; }
        }

        /// <summary>
        /// The identity-card layout read out of the first 1184 bytes of the Value payload. The last
        /// 1024 of those bytes are the raw photo.
        /// </summary>
        public struct CloudB_RChinaCardByte
        {
            public byte HasImage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] Name;//字符串姓名
            public byte Sex;//性别在身份证上是编码数据的，这里已经直接转换为文本保存在Str.Sex数组中
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Nation;//字符串民族
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Birthday;//直接将生日转换为日期型数据
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 70)]
            public byte[] Address;//字符串地址
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
            public byte[] Card;//字符串身份证号
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
            public byte[] Dept;//字符串签发机关
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DateFrm;//直接将有效期起始日期转换为日期型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DateTo;//直接将有限期结束日期转为日期型
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] Photo;
        }
        #endregion

        /// <summary>
        /// A single reply builder shared by all handlers of this instance. Each reply goes through
        /// SetCommand, then AddData calls, then GetAllData.
        /// </summary>
        protected MSnedDataHandle msdh = new MSnedDataHandle();

        /// <summary>
        /// 云设备B
        /// </summary>
        /// <param name="mediator"></param>
        /// <param name="onchange"></param>
        /// <param name="onalarm"></param>
        /// <param name="onreadcard"></param>
        public APTcpCloudB(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard) : base(mediator, onchange, onalarm, onreadcard)
        {
            pack = new basePackCloudB(mediator);
        }


        public override byte GetDoorNumofControl()
        {
            return 1;
        }

        public override byte GetControlType()
        {
            return 36;
        }

        public override byte DoorTZNumOfController()
        {
            return 16;
        }

        //心跳
        public override void HeartEventHandler(string serial, byte[] BufferRX, int len, string remoteip, AcsTcp.ITcp controllerTCPChanne)
        {
            try
            {
                RAcsEvent Data = new RAcsEvent();
                bool IsSuccess = pack.unPackHeartEvent(BufferRX, out Data);
                APControl control = null;
                TestLog.SetLog("serial:" + Data.Serial);
                if (serial == "")
                {
                    serial = Data.Serial;
                    control = mediator.GetControlBySerial(Data.Serial);

                    if (control.hardwareType == null)
                    {
                        return;
                    }
                    control.hardwareType = this;
                    control.hardwareType.GetSocket().SetITcp(controllerTCPChanne);
                    control.hardwareType.GetSocket().SetSerial("", serial, "");

                }
                byte[] data = new byte[2048];
                int dataLen = 0;
                // A packet that fails to unpack is dropped after the binding step, and no reply is
                // sent.
                if (!IsSuccess)
                {
                    return;
                }

                if (control == null)
                {
                    control = mediator.GetControlBySerial(serial);
                    if (control.hardwareType == null)
                    {
                        return;
                    }
                }
                if (control.hardwareType != null)
                {
                    // The controller's hardware type receives this handler's packer, so later
                    // commands use the same packet format.
                    control.hardwareType.SetBasePack(pack);
                }
                // A clock drift of 20 seconds or more in either direction triggers a time set: a
                // device 25 s behind is resynced, and one 19 s behind is not. CalcSum returns a
                // buffer and its length, and only that many bytes are copied and sent.
                if (Math.Abs(((DateTime.Now - Data.Datetime).TotalSeconds)) >= 20)
                {
                    SyncTimeLog.SetLog("设备序列号：" + Data.Serial + "," + DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat));
                    System.Threading.Thread.Sleep(500);
                    pack.SetTime(DateTime.Now);
                    data = pack.CalcSum(ref dataLen);
                    byte[] getData = new byte[dataLen];
                    Array.ConstrainedCopy(data, 0, getData, 0, dataLen);
                    SendAndReturn(serial, getData);
                }
                onchange(0, Data, "EventHandler");

                byte[] ack = null;
                // Only heartbeats longer than 65 bytes ask for a queued command, passing the
                // device's command index and its OK flag. Shorter heartbeats always get the plain
                // acknowledgement below.
                if (len > 65)
                {
                    ack = ControllerPullCmdTask.GetAckHeart(serial, Data.IndexCmd, Data.CmdOK);
                }
                if (ack != null)
                {
                    SendAndReturn(serial, ack);
                }
                else
                {

                    // The acknowledgement carries the OEM code high byte first, so 0x1234 is sent
                    // as 0x12, 0x34.
                    msdh.SetCommand(86);
                    msdh.AddData(Convert.ToByte((Data.OEMCode >> 8)));
                    msdh.AddData(Convert.ToByte((Data.OEMCode & 0xff)));
                    SendAndReturn(Data.Serial, msdh.GetAllData());


                }
            }
            catch (Exception ee)
            {
                // Any exception in heartbeat handling is logged here instead of reaching the
                // channel.
                WebSocketLog.SetLog("心跳解包2：" + ee.ToString());
            }
        }
        //刷卡
        public override void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
            ReadCardEventB(serial, buffRX, len);
        }

        //十六进制字符串转数组
        public byte[] HexStringToByteArrayLoop(string hex)
        {
            // 检查字符串长度是否为偶数
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("16进制字符串长度必须为偶数", nameof(hex));
            }

            // 创建字节数组
            byte[] bytes = new byte[hex.Length / 2];

            // 循环解析每两个字符为一个字节
            for (int i = 0; i < hex.Length; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        NewBaseLog aaa = new NewBaseLog("ReadCardEventBLog", 2);


        /// <summary>
        /// Builds the request table: baseData holds the device fields, MoreData is empty and type
        /// is the data type. It posts the table through HttpCardHandle.PostCard, decodes the JSON
        /// answer, and replies to the serial read from the packet rather than the serial argument.
        /// </summary>
        public virtual void ReadCardEventB(string serial, byte[] buffRX, int len)
        {
            int reminder = 0;
            CloudB_RTCPCardData crcd = pack.unPackReadEventCloudB(buffRX, ref reminder);
            string seriall = System.Text.Encoding.ASCII.GetString(crcd.Serial);
            int Reader = System.Convert.ToInt32(crcd.Reader);
            int DataType = System.Convert.ToInt32(crcd.DataType);
            Hashtable _ht = new Hashtable();

            Hashtable baseData = new Hashtable();
            _ht["baseData"] = baseData;
            baseData["Serial"] = seriall;
            _ht["MoreData"] = new byte[0];
            string Card = "";
            // Type 26 is folded into 6 before the switch, so it takes the identity-card branch and
            // is posted as type 6.
            if (DataType == 26)
            {
                DataType = 6;
            }
            _ht["type"] = DataType;
            switch (DataType)
            {
                case 0:
                    Card = System.Convert.ToString(crcd.Card);
                    break;
                case 1://体温
                case 2://二维码
                    // Types 1 and 2 decode the whole 2048-byte payload as UTF-8. Type 9 decodes
                    // only the reminder bytes reported by the unpacker, as ASCII.
                    Card = WebServer.Controller.TcpHandle.DataHandle.ToStringReplaceNRO(Encoding.UTF8.GetString(crcd.Value));
                    break;
                case 3://mifare
                    Card = "";
                    break;
                case 6://身份证
                    CloudB_RChinaCardByte cc = (CloudB_RChinaCardByte)TcpDataAlgorithm.ByteToStruct(crcd.Value, typeof(CloudB_RChinaCardByte));
                    CloudB_RChinaCard ccc = TcpDataAlgorithm.GetChinaCard(cc);
                    ccc.PhotoBase64 = "";
                    // The photo is attached when the card number is present or the image flag is
                    // 1. In either case, all 1024 photo bytes are encoded.
                    if (!string.IsNullOrEmpty(ccc.Card) || cc.HasImage == 1)
                    {
                        ccc.PhotoBase64 = System.Convert.ToBase64String(cc.Photo);
                    }
                    Card = ccc.Card;
                    baseData["Name"] = ccc.Name;
                    baseData["Sex"] = ccc.Sex;
                    baseData["Bthday"] = ccc.Birthday;
                    baseData["Nation"] = ccc.Nation;
                    baseData["Addr"] = ccc.Address;
                    baseData["Dept"] = ccc.Dept;
                    baseData["DateFrm"] = ccc.DateFrm;
                    baseData["DateTo"] = ccc.DateTo;
                    baseData["Photo"] = ccc.PhotoBase64;
                    break;
                case 9://扫描头跟二维码一样
                    Card = WebServer.Controller.TcpHandle.DataHandle.ToStringReplaceNRO(System.Text.Encoding.ASCII.GetString(crcd.Value, 0, reminder));
                    break;
                case 10://照片
                    // The whole 2048-byte payload is encoded, whatever its used length.
                    string str = Convert.ToBase64String(crcd.Value);
                    Card = str;
                    break;
                case 11://心跳
                    break;
                case 12://南自Mifare
                    Card = WebServer.Controller.TcpHandle.DataHandle.ToStringReplaceNRO(TcpDataAlgorithm.BytesToHexString(crcd.Value));
                    break;
                case 13:
                    break;
            }
            baseData["Card"] = Card;
            baseData["Reader"] = Reader;
            baseData["HTMP"] = "";
            baseData["Door"] = int.Parse(crcd.door.ToString());

            String postcard_str = HttpCardHandle.PostCard(_ht);

            var extObj = AcsSystem.APJson.Decode(postcard_str) as Hashtable;



            // Reply layout after the command: AcsRes and ActIndex as one byte each, Time as a
            // 16-bit low-byte-first value (300 gives 0x2C, 0x01), then three zero bytes.
            // Fixed-width fields follow: Card, Voice, Name, Event and Systime at 18, 40, 16, 32
            // and 20 bytes, for a payload of 133 bytes.
            SetCommandReadCardEventB();
            msdh.AddData(DataHandle.ToByte(APExternal.ToInt(extObj["AcsRes"], 0), 0));
            msdh.AddData(DataHandle.ToByte(APExternal.ToInt(extObj["ActIndex"], 0), 0));
            ushort timeA = (ushort)Convert.ToUInt16(DataHandle.ToString(extObj["Time"]));
            msdh.AddData((byte)(timeA & 0xff));
            msdh.AddData((byte)(timeA >> 8));
            msdh.AddData((byte)0);
            msdh.AddData((byte)0);
            msdh.AddData((byte)0);//后3字节为空
            msdh.AddData(TcpDataAlgorithm.PutBufString(DataHandle.ToString(extObj["Card"]), 18));
            msdh.AddData(TcpDataAlgorithm.PutBufString(DataHandle.ToString(extObj["Voice"]), 40));
            msdh.AddData(TcpDataAlgorithm.PutBufString(DataHandle.ToString(extObj["Name"]), 16));
            msdh.AddData(TcpDataAlgorithm.PutBufString(DataHandle.ToString(extObj["Event"]), 32));
            msdh.AddData(TcpDataAlgorithm.PutBufString(DataHandle.ToString(extObj["Systime"]), 20));
            SendAndReturn(seriall, msdh.GetAllData());
        }

        /// <summary>
        /// A virtual hook for the card-reply command code: 84 here, and 87 in APTcpCloudC.
        /// </summary>
        protected virtual void SetCommandReadCardEventB()
        {
            msdh.SetCommand(84);
        }
    }



}
