/*
 * Holds one controller's settings, read from a Hashtable of named values. Each value is converted
 * through APExternal helpers with fallback defaults, except Type, which uses Convert. Numbers are
 * narrowed with unchecked casts to byte and UInt16, and DoorNum becomes 64 only for expanded lift
 * controllers.
 */
using System.Collections;
using WebServer;
using AcsLanguage;
using System;
using AcsSystem;
namespace WebServer
{
    /// <summary>
    /// 控制器类
    /// </summary>
    public class RController
    {
        /// <summary>
        /// 控制器类
        /// </summary>
        public RController(Hashtable data)
        {
             
            // Type uses Convert.ToByte with no fallback: a non-numeric or out-of-range value
            // throws.
            this.ModeType = (TControlType)Convert.ToByte(data["Type"]);
            this.Name = APExternal.ToString(data["Name"],"");
            this.Serial = APExternal.ToString(data["Serial"],"");
            this.Enable = APExternal.ToBoolean(data["Enable"]);
            this.ControlID = APExternal.ToInt(data["ControlID"],0);
            this.ConnModel = (TConnMode)APExternal.ToInt(data["ConnModel"],0);
            // These casts wrap instead of failing; for example, a port of 70000 becomes 4464.
            this.Port = (UInt16)APExternal.ToInt(data["port"],0);
            this.IP = APExternal.ToString(data["IP"],"");
            this.AreaID = APExternal.ToInt(data["AreaID"],0);
            this.Group = (byte)APExternal.ToInt(data["Group"], 0);
            this.LockEach = (byte)APExternal.ToInt(data["LockEach"],0);
            this.AlarmTime = (UInt16)APExternal.ToInt(data["AlarmTime"],0);
            this.fireTime = (UInt16)APExternal.ToInt(data["fireTime"], 0);
            this.DuressPIN = APExternal.ToString(data["DuressPIN"], ""); 
           

            // The JSON literal is the fallback given to APExternal.ToString; whichever text
            // results is parsed into the ESD table.
            string ESDSetValues = APExternal.ToString(data["ESDSetValues"], "{\"id\":\"\",\"ESDABCardEabled\":\"false\",\"delay\":\"8\",\"HandL\":\"0.75\",\"HandH\":\"10.0\",\"LeftFootL\":\"0.75\",\"LFootH\":\"100.0\",\"Pin\":\"\",\"ChinaCard\":\"\",\"CardNo\":\"\",\"QRCode\":\"\"}");
            this.ESD = APExternal.ToHashtable(ESDSetValues);
            // CardsOpenInOut falls back to 1, while most other numeric settings fall back to 0.
            this.CardsOpenInOut = APExternal.ToInt(data["CardsOpenInOut"],1);
            this.CaptureDeviceID =APExternal.ToInt(data["CaptureDeviceID"], 0);

            this.AlarmMast = APExternal.ToInt(data["AlarmMast"],0);
            this.is16 = APExternal.ToInt(data["is16"],0);
            this.OpenTime = (UInt16)APExternal.ToInt(data["OpenTime"],0);
      
            this.FloorDelay = (UInt16)APExternal.ToInt(data["FloorDelay"],0);
            this.OutPut = APExternal.ToString(data["OutPut"], "");

            this.LiftDoorJson = APExternal.ToString(data["LiftDoorJson"], "");

            this.DeviceKey = APExternal.ToString(data["DeviceKey"], "");
            DoorNum = 0;
          
            // DoorNum stays 0 unless IsExpand is 1 and the type is TAP_Lift; 64 equals the size of
            // LiftDoorStatus in APControlStatus.
            if (APExternal.ToInt(data["IsExpand"], 0) == 1 && this.ModeType ==  TControlType.TAP_Lift )
            {
                DoorNum = 64;
            }
        }
        /// <summary>
        /// 控制器类型
        /// </summary>
        public TControlType ModeType;
        /// <summary>
        /// 控制器连接模式
        /// </summary>
        public TConnMode ConnModel;
        /// <summary>
        /// 控制器名称
        /// </summary>
        public String Name;
        /// <summary>
        /// 控制器序列号
        /// </summary>
        public String Serial;

        public String DuressPIN;
        /// <summary>
        /// 控制器启用标记
        /// </summary>
        public bool Enable;
        /// <summary>
        /// 锁动作时间
        /// </summary>
        public byte LockEach;
        /// <summary>
        /// 报警时间
        /// </summary>
        public UInt16 AlarmTime;
        /// <summary>
        /// 液晶控制器 火灾报警时间
        /// </summary>
        public UInt16 fireTime;
        /// <summary>
        /// 控制器分组
        /// </summary>
        public byte Group;
        /// <summary>
        /// 控制器编号
        /// </summary>
        public int ControlID;
        /// <summary>
        /// 控制器IP地址
        /// </summary>
        public String IP;
        /// <summary>
        /// 控制器端口
        /// </summary>
        public UInt16 Port;
        /// <summary>
        /// 区域编号
        /// </summary>
        public int AreaID;
        /// <summary>
        /// 静电感设置参数
        /// </summary>
        public Hashtable ESD;
        /// <summary>
        /// 双向刷卡模式
        /// </summary>
        public int CardsOpenInOut;

        public int DoorNum;
        public int AlarmMast;
        public int is16;
        public string DeviceKey = "";
        /// <summary>
        /// IsLimitEmpNum and LockDepartment are not read from data, so they keep true and false.
        /// </summary>
        public bool IsLimitEmpNum = true;
        public UInt16 OpenTime;
        public UInt16 FloorDelay;
        public string OutPut;
        /// <summary>
        /// 电梯配置Json
        /// </summary>
        public string LiftDoorJson;

        public bool LockDepartment = false;
        public int CaptureDeviceID = 0;
    }
}
