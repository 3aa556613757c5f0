/*
 * Converts one staged MTmpCardEvent into an MTEvent and enriches it from the in-memory employee,
 * controller and door caches. The event is then either dropped by the record filters or stored and
 * queued for CardEventRecordShowUI. The instance also holds the state for the three-invalid-swipes
 * alert, so results depend on the order in which events arrive. Save returns true when the event
 * was filtered out or stored, and false when the store fails or an exception occurs.
 */
using System;
using System.Collections;
using System.Linq;
using WebServer.CardEventRecord.DAL;
using WebServer.CardEventRecord.Model;
namespace WebServer.CardEventRecord
{
    /// <summary>
    /// 记录保存基类
    /// </summary>
    public class CardEventRecordSaveBase
    {
        DALEventRecord dalEventRecord = new DALEventRecord();
        /// <summary>
        /// Event types listed here are exempt from the invalid-swipe count, and every other type
        /// counts. Only the keys matter, and they are compared as strings.
        /// </summary>
        Hashtable rightCard = new Hashtable();
        /// <summary>
        /// thirdCard, cardTime and nums track the current run: the card being counted, the end of
        /// its one-minute window, and how many counted swipes it has had.
        /// </summary>
        string thirdCard = "";
        DateTime cardTime = DateTime.Now;
        int nums = 0;
        OtherHandle.OtherHandleBase otherHandleBase = new OtherHandle.OtherHandleBase();
        public CardEventRecordSaveBase()
        {
            // The handler is chosen once per instance, so the ESD setting read here applies for
            // the instance's lifetime.
            if (AcsSystem.GlobalAPConfig.IsESD.DataModel.IsESD == 1)
            {
                otherHandleBase = new OtherHandle.ESDOtherHandle();
            }
            rightCard["0"] = 0;
            rightCard["6"] = 0;
            rightCard["7"] = 0;
            rightCard["10"] = 0;
            rightCard["11"] = 0;
            rightCard["12"] = 0;
            rightCard["13"] = 0;
            rightCard["14"] = 0;
            rightCard["15"] = 0;
            rightCard["20"] = 0;
            rightCard["21"] = 0;
            rightCard["22"] = 0;
            rightCard["23"] = 0;
            rightCard["24"] = 0;
            rightCard["25"] = 0;
            rightCard["26"] = 0;
            rightCard["27"] = 0;
            rightCard["32"] = 0;
            rightCard["33"] = 0;
        }
        /// <summary>
        /// 转换存储,增加门事件显示中文按钮信息
        /// </summary>
        public virtual bool Save(MTmpCardEvent m)
        {
            try
            {
                /** 将临时指令存储转化成记录存储*/
                MTEvent mte = new MTEvent();
                mte.TmpCardEventID = m.ID;
                mte.EventTime = DateTime.Parse(m.EventTime);
                mte.CardNo = m.CardNo;
                mte.Reader = m.Reader;
                mte.EventType = m.EventType;
                // SaveTimeStamp reuses the staged row's ID, which CardEventMapHandle later cuts to
                // its last 12 characters for the snapshot name.
                mte.SaveTimeStamp = m.ID;
                mte.Serial = m.Serial;
                mte.DoorIndex = m.DoorIndex;
                mte.PhotoFileName = m.PhotoFileName;
                mte.Note = m.HTMP;
                // This runs before the Other check below, so an ESD result carried in Other
                // overrides the one taken from the ESD JSON.
                otherHandleBase.SetOtherData(m, mte);
                if (m.Other.Contains("ESD"))
                {
                    // Other is read as 'ESD:value', so 'ESD:1' gives ESDResult '1'. A string
                    // containing ESD but no colon makes args[1] throw, and the catch turns that
                    // into a false return.
                    string[] args = m.Other.Split(':');
                    mte.ESDResult = args[1];
                }
                // HttpEventType picks the lookup field: 1 or 9 search by QRCode; 6, 16, 26, 28 or
                // 31 search by PersonCode; any other value searches by CardNo.
                string QueryCardtype = GetQueryCardType(m.HttpEventType);
                Hashtable ht = null;
                if (!string.IsNullOrEmpty(mte.CardNo))
                {
                    ht = MemoryTBHandle.VEmployee.GetEmployeeByCode(QueryCardtype, mte.CardNo, true);
                }
                if (ht != null && ht.Count > 0)
                {
                    mte.EmployeeID = APExternal.ToInt(ht["EmployeeID"], 0);
                    mte.EmpID = APExternal.ToString(ht["EmpID"], "");
                    mte.EmpData = ht;
                }
                //连续三次无效刷卡报警
                if (AcsSystem.GlobalAPConfig.UIMessage.DataModel.ThirdAlarm == 1)
                {
                    // Example: invalid swipes of card A at 10:00:00, 10:00:20 and 10:00:40 take
                    // nums from 0 to 1, 2 and 3. The third swipe raises the alert and moves the
                    // window end to 10:01:40. Because nums is not reset, a fourth invalid swipe of
                    // A inside that window alerts again. A different card, or a swipe after the
                    // window, restarts the count at 1. Exempt event types leave the run untouched.
                    if (!rightCard.ContainsKey(APExternal.ToString(mte.EventType, "")))
                    {
                        if (nums == 0)
                        {
                            cardTime = mte.EventTime.AddMinutes(1);
                            thirdCard = mte.CardNo;
                        }
                        if (mte.EventTime < cardTime)
                        {
                            //同一个卡号三次刷无效卡，弹出报警
                            if (thirdCard == mte.CardNo)
                            {
                                nums++;
                                if (nums >= 3)
                                {
                                    string name = "";
                                    if (ht != null && ht.Count > 0)
                                    {
                                        name = APExternal.ToString(ht["EmployeeName"], "");
                                    }
                                    else
                                    {
                                        name = mte.CardNo;
                                    }
                                    Mediator.CreateSingleInstance().GetPool().ShowUIMessage("连续三次无效刷卡报警：" + name, "", mte.Serial, "", "6");
                                    cardTime = mte.EventTime.AddMinutes(1);
                                }
                            }
                            else
                            {
                                thirdCard = mte.CardNo;
                                cardTime = mte.EventTime.AddMinutes(1);
                                nums = 1;
                            }

                        }
                        else
                        {
                            nums = 1;
                            cardTime = mte.EventTime.AddMinutes(1);
                            thirdCard = mte.CardNo;
                        }
                    }
                }
                // The controller is looked up by serial. Its Type decides how DoorIndex maps to
                // the door address used as the door cache key.
                mte.ControlData = MemoryTBHandle.vControl.GetSerialControl(m.Serial, true);
                bool isDoorData = false;
                if (mte.ControlData != null && mte.ControlData.Count > 0)
                {
                    mte.ControlID = APExternal.ToInt(mte.ControlData["ControlID"], 0);
                    mte.DoorData = MemoryTBHandle.VDoor.GetCacheVDoor(mte.ControlID.ToString(), ReaderToDoorAddress(APExternal.ToInt(mte.ControlData["Type"],0), m.DoorIndex).ToString());
                    if (mte.DoorData != null && mte.DoorData.Count > 0)
                    {
                        mte.DoorID = APExternal.ToInt(mte.DoorData["DoorID"], 0);
                        isDoorData = true;
                    }
                }
                // Events with no matching controller or door are still stored, and the raw staged
                // event is logged.
                if (!isDoorData)
                {
                    BaseLog.SetLog(APExternal.Encode(m));
                }
                //进行过滤,如果达到过滤条件就过滤
                if (WebServer.CardEventRecord.RecordFilter.RecordFilterHandle.RecordFilter(mte))
                {
                    //清除掉临时数据 
                    dalEventRecord.DeleteTmpCardEvent(mte.TmpCardEventID);
                    // A filtered event counts as handled: its staged row is deleted and true lets
                    // LoadData continue with the next row.
                    return true;
                }
                if (dalEventRecord.AddOne(mte))
                {
                    // Nulls become empty tables before the event is queued, so later handlers
                    // reading it find tables rather than null.
                    if (mte.ControlData == null)
                    {
                        mte.ControlData = new Hashtable();
                    }
                    if (mte.DoorData == null)
                    {
                        mte.DoorData = new Hashtable();
                    }
                    CardEventRecordShowUI.Add(mte);
                    return true;
                }
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }
            // This is reached when AddOne fails or an exception was logged, and LoadData then
            // pauses and ends its current pass.
            return false;
        }
        /// <summary>
        /// 读卡器Reder转换成对应的DoorAddress
        /// 在 云模块中为1表示门1，2为门2，在存储过程事件中1为门1，2为门2
        /// 在门禁模块中，0为门1，1为门2.
        /// </summary>
        int ReaderToDoorAddress(int controlType, int DoorIndex)
        {
            // Example: DoorIndex 2 on controller type 2 gives address 1. Types 0 and 10, and any
            // type not listed, always give 0.
            switch (controlType)
            {
                case 0://一体机
                case 10://424
                    return 0;
                case 1://单门控制器
                case 2://双门控制器
                case 5://网络转韦根
                    return DoorIndex - 1;
                case 16://云模块
                case 50:
                case 51:
                case 52:
                case 53:
                    return DoorIndex - 1;
            }
            return 0;
        }

        private string GetQueryCardType(int type)
        {
            switch (type)
            {
                case 0:
                    return "CardNo";
                case 1:
                case 9:
                    return "QRCode";
                case 2:
                    return "CardNo";
                case 6:
                case 16:
                case 26:
                case 28:
                case 31:
                    return "PersonCode";
            }
            return "CardNo";
        }
    }
}
