using System;

namespace WebServer
{
    /// <summary>
    /// 控制器状态
    /// </summary>
    public class APControlStatus
    {
        /// <summary>
        /// 控制器状态
        /// </summary>
        public APControlStatus(string serial, bool enable)
        {
            // Every controller starts offline, with zero type, door status and version and
            // DateTime.MinValue as its clock. Only the serial and the enable flag come from the
            // caller.
            this.ESDOnline = false;
            this.EType = 0;
            this.Datetime = new DateTime();
            this.DoorStatus = 0;
            this.Ver = 0;
            this.Online = false;
            this.Enable = enable;
            this.Serial = serial;
            // Always allocated with 64 entries, one per relay or floor, so readers can index 0..63
            // without a null check.
            LiftDoorStatus = new int[64];//新版电梯控制器支持问扩展模块
            CType=0;
        }
        /// <summary>
        /// 控制器类型 为0-FACE门禁 Android-android门禁
        /// </summary>
        public byte EType;
        /// <summary>
        /// 控制器时间
        /// </summary>
        public DateTime Datetime;
        /// <summary>
        /// 门状态
        /// </summary>
        public byte DoorStatus;
        /// <summary>
        /// 控制器版本
        /// </summary>
        public byte Ver;
        /// <summary>
        /// 是否在线
        /// </summary>
        public bool Online;
        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enable;
        /// <summary>
        /// 是否有需要读卡的标志
        /// </summary>
        public byte FuntionByte;
        /// <summary>
        /// 卡片的总张数
        /// </summary>
        public byte CardNumInPack;
        /// <summary>
        /// 序列编号
        /// </summary>
        public string Serial;
        /// <summary>
        /// 控制器状态信息
        /// </summary>
        public string Msg;
        /// <summary>
        /// 终端在线状态
        /// </summary>
        public bool ESDOnline;
        public byte   CType;

        /// <summary>
        /// 设置启用状态
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            // Changes only the enable flag. Online and the other status fields keep their values.
            Enable = enabled;

        }
        /// <summary>
        /// 终端通知APNETSDK的情况
        /// </summary>
        public byte   MaxStep;
        public byte   Step;
        public byte   progress;
        
        /// <summary>
        /// Result and ResultStr are plain fields. Nothing in this class sets or clears them after
        /// construction.
        /// </summary>
        public bool   Result;
        public string ResultStr;
        /// <summary>
        /// 执行的指令记录
        /// </summary>
        public string CommandStr;

        /// <summary>
        /// 是否更改了状态
        /// </summary>
        public bool IsStateChange = true;
        /// <summary>
        /// 掉电前 无线采集卡是否存在的状态
        /// </summary>
        public bool Show100;
        /// <summary>
        /// 扩展JSON信息
        /// </summary>
        public string JsonMsg;
        /// <summary>
        /// 电梯不同楼层的状态
        /// 即各个继电器的状态 
        /// bit0...bit64
        /// 0-常闭 
        /// 1-动作
        /// 
        /// </summary>
        public int[] LiftDoorStatus;
    }
}
