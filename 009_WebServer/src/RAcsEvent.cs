/*
 * Carries one access-control event through the server. It holds the employee, door and reader,
 * times, display strings, snapshot and video lists, and raw controller status fields. The default
 * constructor sets up every list and buffer. The Mediator constructor sets up only part of them,
 * and the Hashtable constructor fills the event from a stored record. TVedioSnap describes one
 * snapshot request. RCodeData carries scanned code or ID card data together with its own default
 * RAcsEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NPOI.POIFS.Crypt;

namespace WebServer
{
    /// <summary>
    /// 系统事件结构（记录消息）
    /// </summary> 
    public class RAcsEvent
    {
        public UInt32 Index;
        /// <summary>
        /// 是否报警
        /// </summary> 
        public bool isAlarm;

        public bool HasData;
        public string SaveTimeStamp;
        /// <summary>
        /// APEventList merges this into its stored entry, and APGroupmove reads its department and
        /// job ids and names.
        /// </summary>
        public REmp Emp;
        public String Serial;
        /// <summary>
        /// PC时间
        /// </summary>
        public System.DateTime Datetime;
        /// <summary>
        /// 产生时间
        /// </summary>
        public System.DateTime EventTime;
        /// <summary>
        /// 卡号 
        /// </summary> 
        public String CardNo;
        /// <summary>
        /// 逻辑门号
        /// </summary>
        public int Door;
        /// <summary>
        /// 门的读卡器,0-3
        /// </summary>
        public byte Reader;
        /// <summary>
        /// 事件类型
        /// </summary> 
        public byte EventType;
        public String DoorName;
        public string ControlName;
        public string AreaID;
        public string AreaName;
        public string DoorID;
        public string ControlID;
        public string EventTypeStr;
        public string Background;
        public string FrontColor;
        public string Snapfilename;
        /// <summary>
        /// APimgSnap adds relative snapshot paths here.
        /// </summary>
        public List<string> Snaps;
        public List<string> Videos;
        public bool ShowLive;
        public string Voice;
        /// <summary>
        /// 扩容字段,对于不同的厂家应该写成不同的值
        /// </summary>
        public int OEMCode;

        /// <summary>
        /// The default and Mediator constructors create this and set ESDOnline to false.
        /// </summary>
        public APEsd ESDValues;
        public Hashtable ESDValues2;
        public int GESDValue;

        /// <summary>
        /// // 信息类型,0x21事件信息,0x26主机信息
        /// </summary>
        public byte EType;
        public byte CType;
        public byte Second;
        public byte Minute;
        public byte Hour;
        public byte Day;
        public byte Month;
        public int Year;
        /// <summary>
        /// 4个门的开关状态
        /// </summary> 
        public byte DoorStatus;
        public byte Ver;
        public bool Online;
        public byte FuntionByte;
        public byte CardNumInPack;
        public UInt32 CardIndex;
        public byte CardStatus;
        public byte CardStatusL;
        public byte CardStatusH;
        public String QRCode;
        public byte ReturnIndex;
        public String OtherData;

        public UInt16 PullNumber;
        /// <summary>
        /// APimgSnap adds one TVedioSnap request here per snapshot; vediosnap is a single instance
        /// created separately.
        /// </summary>
        public List<TVedioSnap> vediosnaps;
        public TVedioSnap vediosnap;

        public int[] LiftDoorStatus;
        public string HTMP;
        public bool IsSync;
        /// <summary>
        /// The default constructor sizes these at 4 and 5 bytes.
        /// </summary>
        public byte[] TimeSync;
        public byte[] CardNtSync;
        public string msg;
        public uint IndexCmd;
        public byte CmdOK;

        public RAcsEvent()
        {
            Online = false;
            Ver = 0;
            // Defaults to the construction time, which APimgSnap compares with the current time
            // using its 20-second window.
            Datetime = System.DateTime.Now;
            // Only the default constructor sets OEMCode; the other constructors leave it at 0.
            OEMCode = 23456;
            DoorStatus = 0;
            ESDValues = new APEsd();
            ESDValues.ESDOnline = false;
            vediosnaps = new List<TVedioSnap>();
            vediosnap = new TVedioSnap();
            LiftDoorStatus = new int[64];
            HTMP = "";
            Voice = "";
            Snaps = new List<string>();
            Videos = new List<string>();
            TimeSync = new byte[4];
            CardNtSync = new byte[5];
            IsSync = false;
            msg = "";
            GESDValue = 0;
        }

        /// <summary>
        /// _mediator is not used. This constructor leaves Snaps, Videos, HTMP, Voice, TimeSync,
        /// CardNtSync and msg null and OEMCode at 0.
        /// </summary>
        public RAcsEvent(Mediator _mediator)
        {
            Online = false;
            Ver = 0;
            Datetime = System.DateTime.Now;
            DoorStatus = 0;
            ESDValues = new APEsd();
            ESDValues.ESDOnline = false;
            vediosnaps = new List<TVedioSnap>();
            vediosnap = new TVedioSnap();
            LiftDoorStatus = new int[64];
        }

        /// <summary>
        /// Missing columns get defaults through APExternal, and the EventTime column is stored in
        /// Datetime.
        /// </summary>
        public RAcsEvent(Hashtable rec)
        {
            try
            {
                // The first exception ends the filling at that field and is swallowed by the empty
                // catch. HasData is set true only in the last step, so it stays false whenever a
                // conversion fails.
                Emp.EmployeeID = Convert.ToUInt32(rec["EmployeeID"]);
                Emp.EmpID = APExternal.ToString(rec["EmpID"], "");
                SaveTimeStamp = APExternal.ToString(rec["SaveTimeStamp"], "");
                Emp.EmployeeName = APExternal.ToString(rec["EmployeeName"], "");
                Emp.EmployeeCode = APExternal.ToString(rec["EmployeeCode"], "");
                ControlID = APExternal.ToString(rec["ControlID"], "");
                DoorID = APExternal.ToString(rec["DoorID"], "");
                AreaID = APExternal.ToString(rec["AreaID"], "");
                Emp.JobID = APExternal.ToInt(rec["JobID"], 0);
                Emp.DeptID = APExternal.ToInt(rec["DeptID"], 0);
                Emp.DeptName = APExternal.ToString(rec["DeptName"], "");
                Emp.JobName = APExternal.ToString(rec["JobName"], "");
                // EventType is read through a string, so a missing value becomes "0". Values above
                // 255 make Convert.ToByte throw.
                EventType = Convert.ToByte(APExternal.ToString(rec["EventType"], "0"));
                Datetime = APExternal.ToDate(rec["EventTime"], DateTime.Now);
                CardNo = APExternal.ToString(rec["CardNo"], "");
                string reader = APExternal.ToString(rec["Reader"], "0");
                // Door is Reader divided by 2 in integer division: readers 0 and 1 give door 0,
                // and readers 2 and 3 give door 1.
                Reader = Convert.ToByte(reader);
                //逻辑门号计算(以控制器为单位)
                Door = Convert.ToByte(Reader / 2);
                LiftDoorStatus = new Int32[64];//电梯按钮
                isAlarm = false;
                HasData = true;
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// APimgSnap fills these: SnapImg true, videoid from the object's Video option, and snappath as
    /// the absolute file path.
    /// </summary>
    public class TVedioSnap
    {
        public bool SnapImg;
        public string snappath;
        public string videoid;
    }

    public class RCodeData
    {
        public Hashtable emp;
        public String Serial;
        public System.DateTime Datetime;
        public String Code;
        public String RealCard;
        public int Door;
        public byte EventType;
        public UInt32 CardIndex;
        public byte Event;
        public Byte Reader;

        //黑白名单内容  和event一起
        public String Name;           //姓名
        public String Sex;            //性别
        public String Nation;         //名族
        public DateTime BirthDay;     //出生年月
        public String Address;        //住址       
        public String PersonCode;     //公民身份证号码  
        public String Dept;           //隶属单位
        public DateTime DateFrm;      //有效开始日期 身份证要有开始
        public DateTime DateTo;       //有效截至日期 身份证要有截至
        public Byte[] Photo;          //身份证照片  和身份证有效期都要大于等于入场时间并且在白名单里面
        public String FaceSnap;       //抓拍照片
        public RAcsEvent e;

        /// <summary>
        /// e is built with the default RAcsEvent constructor, so its lists and buffers are ready to
        /// use.
        /// </summary>
        public RCodeData()
        {
            e = new RAcsEvent();
        }
    }
}
