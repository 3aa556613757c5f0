/*
 * Overrides BaseAcs's two usage-count hooks so that this card type uses the ChinaCard settings
 * instead of the Http ones. The in/out mask, the counting switch and the reset interval are read
 * from that configuration. The check-then-save order is kept by BaseAcs: MaxCardTimesVerification
 * runs before the door checks, and SaveEmpTimes runs only after every check has passed.
 */
using APBase;
using AcsSystem;
using System;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs
{
    public class Acs_ChinaCard : BaseAcs
    {
        //最大测试次数，次数到了 直接拒绝中国身份证
        public override bool MaxCardTimesVerification(MHttpEmployee mEmp, int Reader)
        {
            int inBit = 1;
            // Bit 1<<Reader selects the direction: reader 0 tests bit 1 and reader 1 tests bit 2.
            // For example, a mask of 3 counts both directions, and 0 disables the limit.
            if ((inBit << Reader & APExternal.ToInt(GlobalAPConfig.ChinaCard.DataModel.ChinaTimesInOut,0)) > 0)
            {
                bool CardTimes = mEmp.isVisitor == 1 || GlobalAPConfig.ChinaCard.DataModel.UseCardTimes;//=1 是访客，访客默认使用，不管参数
                if (CardTimes)
                {
                    int timesReset = GlobalAPConfig.ChinaCard.DataModel.ChinaTimesReset;//次数自动重新开始计算
                    if (timesReset > 0)
                    {
                        DateTime dt = mEmp.LastUpdate;//刷最近使用的时间
                        // The counter restarts when at least the reset number of minutes has
                        // passed since LastUpdate. The zeroed value is only in memory until
                        // SaveEmpTimes stores the next count.
                        if ((DateTime.Now - dt).TotalMinutes >= timesReset)
                        {
                            CardNoCountNowLog.SetLog(mEmp.EmployeeName + ",Reset-CardTimesNow=0");
                            mEmp.CardTimesNow = 0;
                        }
                    }
                    // A MaxCardTimes of 0 or less means no limit. Otherwise, with a maximum of 3,
                    // a current count of 3 is refused.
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
        public override void SaveEmpTimes(MHttpEmployee mEmp, int Reader)
        {
            // Applies the same visitor/UseCardTimes and direction-mask conditions as the check, so
            // only passes that were subject to the limit increase the count.
            bool CardTimes = mEmp.isVisitor == 1 || GlobalAPConfig.ChinaCard.DataModel.UseCardTimes;//=1 是访客，访客默认使用，不管参数
            if (CardTimes)
            {
                int inBit = 1;
                if ((inBit << Reader & APExternal.ToInt(GlobalAPConfig.ChinaCard.DataModel.ChinaTimesInOut,0)) > 0)
                {
                    mEmp.CardTimesNow++;//测试次数加1                
                    CardNoCountNowLog.SetLog(string.Format("{0},CardTimesNow={1}", mEmp.EmployeeName, mEmp.CardTimesNow));
                    MemoryTBHandle.VEmployee.SaveEmpTimes(Convert.ToUInt32(mEmp.EmployeeID), mEmp.CardTimesNow);
                }
            }
        }
    }
}
