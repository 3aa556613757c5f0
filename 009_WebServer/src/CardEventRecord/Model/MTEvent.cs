/*
 * Holds one card event as it is written to TEvent, along with extra lookup data carried alongside
 * it.
 */
using System;
using System.Collections;
using System.Web;

namespace WebServer.CardEventRecord.Model
{
    public class MTEvent
    {
        /// <summary>
        /// Gives non-null defaults to several fields that AddOne passes to SQL; CardNo,
        /// SaveTimeStamp, Serial, TmpCardEventID and the Hashtables stay null.
        /// </summary>
        public MTEvent()
        {
            PhotoFileName = "";
            Note = "";
            ESDResistance = "";
            ESDResult = "";
            ESDMode = "";
            ESDValue = 0;
            EmployeeID = 0;
            EmpID = "";
            ControlID = 0;
            DoorID = 0;
        }
        /// <summary>
        /// 临时事件记录ID
        /// </summary>
        public string TmpCardEventID { get; set; }     
        public DateTime EventTime { get; set; }
        public int EmployeeID { get; set; }
        public string CardNo { get; set; }
        public int DoorID { get; set; }
        /// <summary>
        /// DoorIndex, Serial, the URL photo names and the Hashtables are not written by
        /// DALEventRecord.AddOne.
        /// </summary>
        public int DoorIndex { get; set; }
        public int ControlID { get; set; }
        public string Serial { get; set; }
        public int Reader { get; set; }
        public int EventType { get; set; }
        public string PhotoFileName { get; set; }
        public string URLPhotoFileName { get; set; }
        public string URLPhotoFileName2 { get; set; }
        public int ESDValue { get; set; }
        public string EmpID { get; set; }
        public string SaveTimeStamp { get; set; }

        public string Note { get; set; }
        /// <summary>
        /// 静电枪电阻值
        /// </summary>
        public string ESDResistance { get; set; }
        /// <summary>
        /// 静电枪检测结果
        /// </summary>
        public string ESDResult { get; set; }
        /// <summary>
        /// 静电枪模式
        /// </summary>
        public string ESDMode { get; set; }
        public Hashtable ESDValues { get; set; }
        public Hashtable EmpData { get; set; }
        public Hashtable ControlData { get; set; }
        public Hashtable DoorData { get; set; }
    }
}
