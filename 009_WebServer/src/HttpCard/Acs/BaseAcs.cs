/*
 * Runs the chain of checks for one card or face event at an HTTP-connected door. At the first
 * failure it writes a code into mHttpControl.EventType and returns a response built from the
 * control. The order is: door lookup, the custom pre-check, node limit, employee status, validity
 * dates, swipe interval, address and age filters, usage count, door permission and time, optional
 * attendance windows, temperature, and the custom end check. Only when all of them pass is the
 * usage count saved and the event time updated. The count, interval and limit methods are virtual
 * so that subclasses such as Acs_ChinaCard can swap the configuration they read.
 */
using APBase;
using AcsSystem;
using System;
using System.Collections;
using System.Linq;
using WebServer.HttpCard.Acs.Customized;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs
{
    public class BaseAcs
    {
        /// <summary>
        /// Log that receives each usage-counter reset and increment.
        /// </summary>
        protected NewBaseLog CardNoCountNowLog = new NewBaseLog("CardNoCountNowLog", 10);

        public virtual MHttpCardReturn HttpAcsVerification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {

            // The door is looked up in the cache by controller ID and door index; an unknown door
            // is refused with 76 before any other check.
            Hashtable HashDoor = MemoryTBHandle.VDoor.GetCacheVDoor(mHttpControl.ControlID.ToString(), mHttpControl.DoorIndex.ToString());
            if (HashDoor == null)
            {
                mHttpControl.EventType = 76;
                return new MHttpCardReturn(mHttpControl);
            }
            mHttpControl.DoorData = HashDoor;
            // OpenTime is copied here so that the temperature response built later can carry the
            // door's open time.
            mHttpControl.OpenTime = APExternal.ToString(mHttpControl.DoorData["OpenTime"], "");

            // The custom hook sets its own EventType when it refuses, so none is assigned here.
            if (!baseCustomizedAcsVerification.Verification(mHttpControl, mEmp))
            {

                return new MHttpCardReturn(mHttpControl);
            }
            //节点上最大人数限制判断
            if (!IsLimitEmpNum(mHttpControl))
            {
                // IsLimitEmpNum also returns false when the controller is not found, so that case
                // is reported as 35 as well.
                mHttpControl.EventType = 35;
                return new MHttpCardReturn(mHttpControl);
            }
            //系统删除的人，或者状态已经变化 还发送人脸除非，提示
            if (mEmp.Deleted || !mEmp.EmpEnable)
            {
                // A deleted or disabled employee is refused with 1.
                mHttpControl.EventType = 1;
                return new MHttpCardReturn(mHttpControl);
            }
            //发卡时间过期
            if (mEmp.EndDate < DateTime.Now || DateTime.Now < mEmp.RegDate)
            {
                // Cards are valid only from RegDate to EndDate; outside that range the code is 3.
                mHttpControl.EventType = 3;
                return new MHttpCardReturn(mHttpControl);
            }
            // A strategy ID of 0 means no strategy, so the swipe-interval check is skipped;
            // LastUpdate is passed as the time of the previous swipe.
            if (mEmp.EmpStrategyID != 0)
            {
                if (!EmpStrategyVerification(mEmp.EmpStrategyID, mHttpControl.ControlID, mEmp.LastUpdate))
                {
                    mHttpControl.EventType = 94;
                    return new MHttpCardReturn(mHttpControl);
                }
            }
            // This is a constant true, so the address and age filters always run.
            bool isRemotePCIpConsistency = true;
            if (isRemotePCIpConsistency)
            {
                // A true result from either filter means the card does not fit the controller's
                // restriction and is refused.
                bool isAddressFilter = MemoryTBHandle.EmpStrategy.GetIsAddressFilter(mHttpControl.ControlID.ToString(), mEmp.Home);
                //卡属性限制
                if (isAddressFilter)
                {
                    mHttpControl.EventType = 105;//卡属性不吻合
                    return new MHttpCardReturn(mHttpControl);
                }
                bool isAgeFilter = MemoryTBHandle.EmpStrategy.GetIsAgeFilter(mHttpControl.ControlID.ToString(), mEmp.Birthday.ToString());//根据生日判断卡年龄属性
                if (isAgeFilter)
                {
                    mHttpControl.EventType = 107; //卡年龄属性不吻合
                    return new MHttpCardReturn(mHttpControl);
                }
            }

            // Runs before the door checks so that an exhausted count is refused with 87; the count
            // itself is only increased at the end of a fully successful pass.
            if (!MaxCardTimesVerification(mEmp, mHttpControl.Reader))
            {
                mHttpControl.EventType = 87;//测试次数到了，提示
                return new MHttpCardReturn(mHttpControl);
            }
            #region 判断门结束
            // Starts at 3, so an empty door-time table is refused with 3. The attendance refusal
            // below reuses this variable, which holds 3 unless a door-time row changed it before a
            // later row granted access.
            int eventType = 3;
            //卡和门权限判断
            if (!AcsVerificationHandle.Verification(mEmp.EmployeeID, mEmp.ACCESSID, APExternal.ToInt(mHttpControl.DoorData["id"], 0),
                   mHttpControl.Reader, mEmp.InAndOut, ref eventType))
            {
                mHttpControl.EventType = eventType;
                return new MHttpCardReturn(mHttpControl);
            }
            //判断自定义考勤 
            if (GlobalAPConfig.ACSBaseConfig.DataModel.IsEnableKQAcs == 1)
            {
                // Checked only when the attendance feature is enabled, using the windows that
                // AcsTimeSystemHandle builds.
                if (!AcsTimeSystemHandle.IsAdopt(mEmp.EmployeeID, mEmp.JobID,mEmp.DeptID))
                {
                    mHttpControl.EventType = eventType;
                    return new MHttpCardReturn(mHttpControl);
                }
            }
            //温度判断
            MHttpCardReturn httpCardReturn = IsHTMPNote(mHttpControl, mEmp);
            #endregion
            //自定义的结束验证
            if (!baseCustomizedAcsVerification.EndVerification(mHttpControl, mEmp))
            {
                // The end hook runs after the temperature check, so it still runs when the
                // temperature was abnormal.
                return new MHttpCardReturn(mHttpControl);
            }
            #region 一切都符合的情况下 处理数据
            //记录已测试数据
            SaveEmpTimes(mEmp, mHttpControl.Reader);
            // Updating the event time after SaveEmpTimes gives the next event a new LastUpdate,
            // which is used by the swipe-interval and counter-reset checks.
            MemoryTBHandle.VEmployee.UpdateCardEventTime(mEmp.EmployeeID.ToString(), mHttpControl.Reader);
            #endregion
            // Returns the temperature response, which is null when no usable temperature was
            // supplied, so callers must build their own pass response in that case.
            return httpCardReturn;
        }

        /// <summary>
        /// Set when the object is built. Which custom variant is returned is decided by
        /// CustomizedAcsVerificationHandle.
        /// </summary>
        private BaseCustomizedAcsVerification baseCustomizedAcsVerification = CustomizedAcsVerificationHandle.GetBaseCustomizedAcsVerification();

        /// <summary>
        /// 人脸安卓盒子相同卡号连刷，时间间隔验证
        /// </summary>
        /// <param name="EmpStrategyID"></param>
        /// <param name="ControlID"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public virtual bool EmpStrategyVerification(int EmpStrategyID, int ControlID, DateTime eventTime)
        {
            // Refuses a repeat swipe when the strategy sets an interval above 0, lists this
            // controller in its ids, and fewer seconds than the interval have passed since
            // eventTime. For example, an interval of 10 with a previous swipe 4 seconds ago
            // returns false. A missing strategy, a missing ids array or an interval of 0 allows
            // the swipe.
            Hashtable htEmpStrategy = MemoryTBHandle.EmpStrategy.GetOneEmpStrategy(EmpStrategyID.ToString());
            //处理卡策略禁止连续刷卡验证
            if (htEmpStrategy != null)
            {
                //间隔秒刷卡
                int iCardTimeInterval = APExternal.ToInt(htEmpStrategy["CardTimeInterval"], 0);
                // ids must be an object[] of boxed ints for the cast in the filter below; any
                // other type is treated as having no controllers.
                object[] ids = htEmpStrategy["ids"] as object[];
                if (ids != null)
                    if (iCardTimeInterval > 0)
                    {
                        if (ids.Where(t => (int)t == ControlID).Count() > 0)
                        {
                            //读卡时间
                            DateTime dtRegTime = APExternal.ToDate(eventTime, DateTime.Now.AddSeconds(-(iCardTimeInterval + 3)));
                            //时间差
                            TimeSpan tsDValue = DateTime.Now - dtRegTime;
                            if (tsDValue.TotalSeconds < iCardTimeInterval)
                            {
                                return false;
                            }
                        }
                    }
            }
            return true;
        }
        /// <summary>
        /// 最大测试次数，次数到了 直接拒绝中国身份证
        /// </summary>
        /// <param name="mEmp"></param>
        /// <returns></returns>
        public virtual bool MaxCardTimesVerification(MHttpEmployee mEmp, int Reader)
        {
            int inBit = 1;
            if ((inBit << Reader & GlobalAPConfig.Http.DataModel.CardTimesInOut) > 0)
            {
                if (mEmp == null)
                {
                    ControllerHTTPLog.SetLog("MaxCardTimesVerification:mEmp==null");
                }
                if (GlobalAPConfig.Http == null)
                {
                    ControllerHTTPLog.SetLog("MaxCardTimesVerification:GlobalAPConfig.Http==null");
                }
                bool CardTimes = mEmp.isVisitor == 1 || GlobalAPConfig.Http.DataModel.UseCardTimes;//=1 是访客，访客默认使用，不管参数
                if (CardTimes)
                {
                    // Reset interval in minutes. For example, with 60, a previous use 75 minutes
                    // ago sets the counter to 0 before the limit is tested.
                    int timesReset = GlobalAPConfig.Http.DataModel.CardTimesReset;//次数自动重新开始计算
                    if (timesReset > 0)
                    {
                        DateTime dt = mEmp.LastUpdate;//刷最近使用的时间
                        if ((DateTime.Now - dt).TotalMinutes >= timesReset)
                        {
                            CardNoCountNowLog.SetLog(mEmp.EmployeeName + ",Reset-CardTimesNow=0");
                            mEmp.CardTimesNow = 0;
                        }
                    }
                    // A maximum of 0 means unlimited. Otherwise the count must be below the
                    // maximum, so a maximum of 3 allows counts 0 to 2.
                    if (mEmp.MaxCardTimes > 0)
                    {
                        if (mEmp.CardTimesNow >= mEmp.MaxCardTimes)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            else return true;
        }
        //记录已测试数据
        public virtual void SaveEmpTimes(MHttpEmployee mEmp, int Reader)
        {
            // The count goes up by one only for a counted direction and only after every check has
            // passed; it is stored through VEmployee under the employee ID.
            bool CardTimes = mEmp.isVisitor == 1 || GlobalAPConfig.Http.DataModel.UseCardTimes;//=1 是访客，访客默认使用，不管参数
            if (CardTimes)
            {
                int inBit = 1;
                if ((inBit << Reader & GlobalAPConfig.Http.DataModel.CardTimesInOut) > 0)
                {
                    mEmp.CardTimesNow++;//测试次数加1   
                    CardNoCountNowLog.SetLog(string.Format("{0},CardTimesNow={1}", mEmp.EmployeeName, mEmp.CardTimesNow));           
                    MemoryTBHandle.VEmployee.SaveEmpTimes(Convert.ToUInt32(mEmp.EmployeeID), mEmp.CardTimesNow);
                }
            }
        }
        /// <summary>
        /// 门禁节点上，最大人数限制
        /// </summary>
        /// <param name="mHttpControl"></param>
        /// <returns></returns>
        public virtual bool IsLimitEmpNum(MHttpControl mHttpControl)
        {
            // Refuses when the controller is unknown. When the controller's IsLimitEmpNum flag is
            // off, an entry on reader 0 is also refused if the employee has department 0 or the
            // controller has LockDepartment set. Every other case passes.
            APControl control = Mediator.GetMediator().GetControlByID(mHttpControl.ControlID.ToString());
            if (control == null) 
            {
                return false;
            }
            if (!control.Data.IsLimitEmpNum)
            {
                if ((mHttpControl.HttpEmployee.DeptID == 0|| control.Data.LockDepartment)&& mHttpControl.Reader == 0)
                {
                   return false;
                }
            }
            return true;
        }
        //健康码操作
        public virtual MHttpCardReturn IsHTMPNote(MHttpControl mHttpControl,MHttpEmployee mEmp)
        {
            // Builds the temperature response. An empty HTMP returns null and leaves the event
            // type unchanged.
            mHttpControl.HttpEmployee.HTMP = mHttpControl.HTMP;
            if (mHttpControl.HTMP!="")
            {
                MHttpCardReturn httpCardReturn = new MHttpCardReturn(mHttpControl, "1", mEmp.CardNo, mHttpControl.Reader.ToString(),
                    mHttpControl.OpenTime, mEmp.EmployeeName, mHttpControl.EventType,"","");
                // Two fixed card numbers force the normal and abnormal results, whatever the HTMP
                // value.
                if (mEmp.CardNo == "1234567")//绿码
                {
                    httpCardReturn.Note = mHttpControl.HTMP + "体温正常";
                }
                else if(mEmp.CardNo == "7654321")
                {
                    httpCardReturn.AcsRes = "2";//红码
                    httpCardReturn.Time = GlobalAPConfig.Temperature.DataModel.AlarmTime.ToString();
                    mHttpControl.EventType = 104;
                    httpCardReturn.Event = MemoryTBHandle.EventType.GetCacheEventTypeString(mHttpControl.EventType.ToString());
                    httpCardReturn.Voice = httpCardReturn.Event;
                    httpCardReturn.Note = mHttpControl.HTMP + "体温异常";//红码  
                }
                else//体温
                {
                    // A value that cannot be parsed or is not positive returns null, so no
                    // temperature response is produced even though HTMP was supplied.
                    double dHTMP = APBase.APExternal.ToDouble(mHttpControl.HTMP,0);
                    if (dHTMP > 0)
                    {
                        // At or above the configured threshold the response gets AcsRes "2", the
                        // alarm time, event 104, and that event's text as the voice. For example,
                        // with a threshold of 37.3, a reading of 37.5 is abnormal and 36.8 is
                        // normal.
                        if (dHTMP >= GlobalAPConfig.Temperature.DataModel.OutliersTemperature)//体温异常
                        {
                            httpCardReturn.AcsRes = "2";//红码
                            httpCardReturn.Time = GlobalAPConfig.Temperature.DataModel.AlarmTime.ToString();
                            mHttpControl.EventType = 104;
                            httpCardReturn.Event = MemoryTBHandle.EventType.GetCacheEventTypeString(mHttpControl.EventType.ToString());
                            httpCardReturn.Voice = httpCardReturn.Event;
                            httpCardReturn.Note = mHttpControl.HTMP + "体温异常";//红码
                        }
                        else//正常
                        {
                            httpCardReturn.Note = mHttpControl.HTMP + "体温正常";
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                // The reading is stored with a ℃ suffix in the employee data attached to the
                // control.
                mHttpControl.EmpData["HTMP"] = mHttpControl.HTMP + "℃";
                return httpCardReturn;
            }
            return null;
        }
    }
}
