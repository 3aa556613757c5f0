/*
 * Defines door-side records built from Hashtable rows. RDoor holds one door's settings. RDoorTZ
 * holds one time-zone period with its weekday mask and verify mode. RDoorTZData packs time-zone
 * numbers into the four bytes sent for a door. RDoor and RDoorTZ use Convert calls with no
 * fallback, so a missing key gives 0, false or DateTime.MinValue, but a value that does not fit
 * throws.
 */
using System.Collections;
using WebServer;
using AcsLanguage;
using System;
using AcsSystem;
using System.Data.SqlClient;
namespace WebServer
{
    /// <summary>
    /// 门数据
    /// </summary>

     public class RDoor
    {
        /// <summary>
        /// 门名字
        /// </summary>
        public string DoorName;
        /// <summary>
        ///  密码
        /// </summary>
        public String DuressPIN;
        /// <summary>
        /// 双报警
        /// </summary>
        public Boolean DoorAlerm2Long;
        public Boolean PassBack;
        public Boolean DoorEnable;
        public byte DoorAddress;
        public byte LockEach;
        public byte CloseOutTime;
        public byte AlarmMast;
        public byte MCardsOpen;
        public byte MCardsOpenInOut;
        public UInt16 OpenTime;
        public UInt16 AlarmTime;
        public UInt16 ControlAlarmTime;
        /// <summary>
        /// 液晶门锁火灾报警时间
        /// </summary>
        public UInt16 fireTime;
        public UInt32 ControlID;
        public UInt32 DoorID;

        public string LiftDoorJson;
        /// <summary>
        /// 门类
        /// </summary>
        public RDoor(Hashtable rec)
        {
            // Missing keys convert to zero or false, while out-of-range numbers, such as 300 for
            // DoorAddress, throw OverflowException.
            this.DoorID = Convert.ToUInt32(rec["DoorID"]);
            this.ControlID = Convert.ToUInt32(rec["ControlID"]); ;
            // DoorName must be present, because ToString is called on the entry itself.
            this.DoorName = rec["DoorName"].ToString();
            this.DoorAddress = Convert.ToByte(rec["DoorAddress"]);
            this.OpenTime = Convert.ToUInt16(rec["OpenTime"]);
            this.CloseOutTime = Convert.ToByte(rec["CloseOutTime"]);
            this.DoorAlerm2Long = Convert.ToBoolean(rec["DoorAlerm2Long"]);
            this.PassBack = Convert.ToBoolean(rec["PassBack"]);
            this.DoorEnable = Convert.ToBoolean(rec["DoorEnable"]);
            this.AlarmMast = Convert.ToByte(rec["AlarmMast"]);
            this.AlarmTime = Convert.ToUInt16(rec["AlarmTime"]);
            this.MCardsOpen = Convert.ToByte(rec["MCardsOpen"]);
            this.MCardsOpenInOut = Convert.ToByte(rec["MCardsOpenInOut"]);
            this.ControlAlarmTime = Convert.ToUInt16(rec["ControlAlarmTime"]);
            this.fireTime = Convert.ToUInt16(rec["fireTime"]);
            // Only DuressPIN and LiftDoorJson go through APExternal with an empty-string fallback.
            this.DuressPIN = APExternal.ToString(rec["DuressPIN"], "");
            this.LiftDoorJson = APExternal.ToString(rec["LiftDoorJson"], "");
        }


      
    }

    /// <summary>
    /// 门时段类
    /// </summary>
    public class RDoorTZ
    {
        /// <summary>
        /// 时段序号
        /// </summary>
        public byte Item;
        /// <summary>
        /// 门时段名称
        /// </summary>
        public String DoorTimeName;
        /// <summary>
        /// 门1时段开始时间
        /// </summary>
        public DateTime FrmTime;
        /// <summary>
        /// 门1时段结束时间
        /// </summary>
        public DateTime ToTime;
        /// <summary>
        /// 门1时段有效区块
        /// </summary>
        public Boolean Deleted;
        /// <summary>
        /// 门1周一
        /// </summary>
        public Boolean Week1;
        /// <summary>
        /// 门1周二
        /// </summary>
        public Boolean Week2;
        /// <summary>
        /// 门1周三
        /// </summary>
        public Boolean Week3;
        /// <summary>
        /// 门1周四
        /// </summary>
        public Boolean Week4;
        /// <summary>
        /// 门1周五
        /// </summary>
        public Boolean Week5;
        /// <summary>
        /// 门1周六
        /// </summary>
        public Boolean Week6;
        /// <summary>
        /// 门1周日
        /// </summary>
        public Boolean Week7;
        /// <summary>
        /// 门1节假日
        /// </summary>
        public Boolean Holiday;
        /// <summary>
        /// 反潜回
        /// </summary>
        public Boolean PassBack;
        /// <summary>
        /// 权限区间最大结束时间
        /// </summary>
        public DateTime EndDate;
        /// <summary>
        /// 锁验证模式
        /// </summary>
        public byte Indetify;
        /// <summary>
        /// 组群
        /// </summary>
        public byte Group;
        /// <summary>
        /// 门Id
        /// </summary>
        public uint DoorID;
        /// <summary>
        /// 筛选时段的id
        /// </summary>
        public uint ID;

        public uint DoorAddress;
        public byte week;


        /// <summary>
        /// 门时段类
        /// </summary>
        public RDoorTZ(Hashtable DoorTZ)
        {
            this.Item = Convert.ToByte(DoorTZ["Item"]);
            // DoorTimeName must be present, because ToString is called directly on the entry.
            this.DoorTimeName = DoorTZ["DoorTimeName"].ToString();
            this.FrmTime = Convert.ToDateTime(DoorTZ["FrmTime"]);
            this.ToTime = Convert.ToDateTime(DoorTZ["ToTime"]);
            this.Deleted = Convert.ToBoolean(DoorTZ["Deleted"]);
            this.Week1 = Convert.ToBoolean(DoorTZ["Week1"]);
            this.Week2 = Convert.ToBoolean(DoorTZ["Week2"]);
            this.Week3 = Convert.ToBoolean(DoorTZ["Week3"]);
            this.Week4 = Convert.ToBoolean(DoorTZ["Week4"]);
            this.Week5 = Convert.ToBoolean(DoorTZ["Week5"]);
            this.Week6 = Convert.ToBoolean(DoorTZ["Week6"]);
            this.Week7 = Convert.ToBoolean(DoorTZ["Week7"]);
            this.Holiday = Convert.ToBoolean(DoorTZ["Holiday"]);
            this.Indetify = Convert.ToByte(DoorTZ["Indetify"]);
            this.EndDate = Convert.ToDateTime(DoorTZ["EndDate"]);
            this.PassBack = Convert.ToBoolean(DoorTZ["PassBack"]);
            this.Group = Convert.ToByte(DoorTZ["Group"]);

            this.ID = Convert.ToUInt32(DoorTZ["id"]);
            this.DoorAddress= Convert.ToUInt32(DoorTZ["DoorAddress"]);
            // week packs the day flags into one byte: bit0 is Week7, bits 1 to 6 are Week1 to
            // Week6, and bit7 is Holiday. For example, Week1 to Week5 give 0x3E, and adding
            // Holiday gives 0xBE.
            if (this.Week7) week |= 0x1;
            if (this.Week1) week |= 0x2;
            if (this.Week2) week |= 0x4;
            if (this.Week3) week |= 0x8;
            if (this.Week4) week |= 0x10;
            if (this.Week5) week |= 0x20;
            if (this.Week6) week |= 0x40;
            if (this.Holiday) week |= 0x80;
            // Indetify is first read as a TIndefityType value, then replaced by the matching
            // TAcsIndetify value, so after construction it holds the device-side code.
            this.Indetify = Convert.ToByte(GetIndetifyByte(Indetify));


        }
        TAcsIndetify GetIndetifyByte(byte Value)
        {
            // Each listed TIndefityType maps to one TAcsIndetify; any other value falls back to
            // card only.
            TIndefityType Indetify = (TIndefityType)Value;
            switch (Indetify)
            {
                case TIndefityType.is_Card: return TAcsIndetify.Access_CARD_ONLY;
                case TIndefityType.is_DCard: return TAcsIndetify.Access_DUAL_AUTH;
                case TIndefityType.is_CardPIN: return TAcsIndetify.Access_CARD_PIN;
                case TIndefityType.is_PIN: return TAcsIndetify.Access_PIN_ONLY;
                case TIndefityType.is_DoorTimer: return TAcsIndetify.Access_DOOTTIMER;
                case TIndefityType.is_alarmTimer: return TAcsIndetify.Access_ALARMTIMER;
                case TIndefityType.is_Free: return TAcsIndetify.Access_FREE_ACCESS;
                case TIndefityType.is_CardOPIN: return TAcsIndetify.Access_CARD_OR_PIN;
                case TIndefityType.is_BttnTime: return TAcsIndetify.Access_BTTNTIME;
                case TIndefityType.is_Client: return TAcsIndetify.Access_CLIENT;
                default: return TAcsIndetify.Access_CARD_ONLY;

            }
        }
    }

    /// <summary>
    /// 门时段转换类
    /// </summary>
    public class RDoorTZData
    {// 门时段类
        /// <summary>
        /// 时段序号
        /// </summary>
        public byte  Item;
        public byte Type;
        public byte DoorAddress;
        /// <summary>
        /// Raw time-zone numbers: GetTZ2 reads the first two entries and GetTZ4 the first four, so
        /// shorter arrays throw.
        /// </summary>
        public UInt16[] TZ;
        /// <summary>
        /// Returns TZ1 to TZ4 as they stand, without reading TZ. The result therefore reflects
        /// direct assignments or the last GetTZ2 or GetTZ4 call.
        /// </summary>
        public byte[] GetTZ()
        {
            byte[] buf = new byte[4];
            buf[0] = TZ1;
            buf[1] = TZ2;
            buf[2] = TZ3;
          
            buf[3] = TZ4;
          
            return buf;
        }
        /// <summary>
        /// //门1时段
        /// </summary>
        public byte TZ1 = 0;
        public byte TZ2 = 0;
        public byte TZ3 = 0;
        public byte TZ4 = 0;
        /// <summary>
        /// 门2时段
        /// </summary>
        public byte LTZ1 = 0;
        public byte LTZ2 = 0;
        public byte LTZ3 = 0;
        public byte LTZ4 = 0;
        /// <summary>
        /// 门3时段
        /// </summary>
        public byte LTZ5 = 0;
        public byte LTZ6 = 0;
        /// <summary>
        /// 门4时段
        /// </summary>
        public byte LTZ7 = 0;
        public byte LTZ8 = 0;



        /// <summary>
        /// Splits two 16-bit entries into four bytes, low byte first, and also stores them in TZ1
        /// to TZ4. For example, TZ = {0x0201, 0x0403} gives 01, 02, 03, 04.
        /// </summary>
        public byte[] GetTZ2()
        {
            TZ1 = Convert.ToByte(TZ[0] & 0xff);
            TZ2 = Convert.ToByte((TZ[0] >> 8) & 0xff);
            TZ3 = Convert.ToByte(TZ[1] & 0xff);
            TZ4 = Convert.ToByte((TZ[1] >> 8) & 0xff);
            byte[] buf = new byte[4];
            buf[0] = TZ1;
            buf[1] = TZ2;
            buf[2] = TZ3;

            buf[3] = TZ4;

            return buf;
        }

        /// <summary>
        /// Keeps only the low byte of each of the four entries and also stores them in TZ1 to TZ4.
        /// For example, 0x0105 becomes 0x05.
        /// </summary>
        public byte[] GetTZ4()
        {
            TZ1 = Convert.ToByte(TZ[0] & 0xff);
            TZ2 = Convert.ToByte(TZ[1] & 0xff);
            TZ3 = Convert.ToByte(TZ[2] & 0xff);
            TZ4 = Convert.ToByte(TZ[3] & 0xff);
            byte[] buf = new byte[4];
            buf[0] = TZ1;
            buf[1] = TZ2;
            buf[2] = TZ3;

            buf[3] = TZ4;

            return buf;
        }

    }
}
