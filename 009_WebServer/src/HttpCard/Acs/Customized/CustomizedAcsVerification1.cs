/*
 * Access check that pairs entries with exits. A swipe on reader 1 records an entry. A later swipe
 * on any other reader closes it, and fails and blacklists the employee when the gap exceeds the
 * configured overtime in seconds. Verification wraps Verification2 and marks the event PunchedOut
 * whenever it fails. State lives in the database through DALCustomizedAcsVerification1: the query
 * returns two tables, where any row in the first refuses at once and the second holds the open
 * entry (STime, DoorID, Reader). Each exit writes a record with JudgeResult 1 when in time, 3 when
 * overtime, and 2 when there is no entry.
 */
using AcsSystem;
using System;
using System.Data;
using System.Web;
using WebServer.DAL;
using WebServer.DAL.Model;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    public class CustomizedAcsVerification1 : BaseCustomizedAcsVerification
    {
        /// <summary>
        /// The constructor replaces this 60 with the configured Overtime, passing 600 as
        /// APExternal.ToInt's default.
        /// </summary>
        private int overtime = 60;
        public CustomizedAcsVerification1() : base()
        {
            overtime = APExternal.ToInt(GlobalAPConfig.CustomizedAcsVerification1.DataModel.Overtime, 600);
        }

        public override bool Verification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            bool flag = Verification2(mHttpControl, mEmp);
            if (flag == false)
            {
                mHttpControl.EventType = (int)EventType.PunchedOut;
            }
            return flag;
        }

        /// <summary>
        /// 1进与出需配对，进刷卡后60秒后进行检测
        /// </summary>
        /// <param name="mEmp"></param>
        /// <returns></returns>
        private bool Verification2(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            try
            {
                TestLog.SetLog("Verification:1");
                // A missing employee or empty EmpID is refused.
                if (mEmp == null || string.IsNullOrEmpty(mEmp.EmpID))
                {
                    return false;
                }
                string empid = mEmp.EmpID;
                int reader = mHttpControl.Reader;

                int sDoorID = APExternal.ToInt(mHttpControl.DoorData["DoorID"], 0);
                TestLog.SetLog("Verification:2");
                DataSet ds = DALCustomizedAcsVerification1.QueryEmpAcsVerification1(empid);
                // A missing result or a wrong table count lets the person through; any row in the
                // first table refuses.
                if (ds == null || ds.Tables.Count != 2)
                {
                    return true;
                }
                if (ds.Tables[0].Rows.Count > 0)
                {
                    return false;
                }
                TestLog.SetLog("Verification:3");
                DataTable dt = ds.Tables[1];
                string sTime = "";
                int doorID = 0;
                int Reader = 0;//控制器
                if (dt.Rows.Count > 0)
                {
                    sTime = APExternal.ToString(dt.Rows[0]["STime"], "");
                    doorID = APExternal.ToInt(dt.Rows[0]["DoorID"], 0);
                    Reader = APExternal.ToInt(dt.Rows[0]["Reader"], 0);
                }

                // Reader 1 is the entry side, and an entry always passes.
                if (reader == 1)
                {
                    // An entry that is still open is first closed as unmatched, with JudgeResult 2
                    // and no exit time, before the new entry is stored.
                    if (sTime != "")
                    {//已有进的记录,那后面那条数据
                        MAcsInOutRecord1 mOut = new MAcsInOutRecord1();
                        mOut.EmpID = empid;
                        mOut.STime = sTime;
                        mOut.ETime = "";
                        mOut.JudgeResult = 2;
                        mOut.SDoorID = sDoorID;
                        mOut.SReader = reader;
                        DALCustomizedAcsVerification1.AddAcsInOutRecord1(mOut);

                    }

                    DALCustomizedAcsVerification1.AddAcsInOut1(empid, DateTime.Now, sDoorID, reader);//进
                    return true;
                }

                bool flag = false;

                DateTime dtNow = DateTime.Now;//当前时间
                MAcsInOutRecord1 mModiy = new MAcsInOutRecord1();
                mModiy.EmpID = empid;
                mModiy.STime = sTime;
                mModiy.ETime = dtNow.ToString(AcsTime.TimeLongFormat);
                mModiy.EDoorID = sDoorID;
                mModiy.EReader = reader;
                if (sTime != "")
                {//已有进的记录才開始计算
                    // Worked example with overtime 600 and STime 10:00:00. An exit at 10:12:00 is
                    // 720 seconds, so JudgeResult 3, refused and blacklisted. An exit at 10:05:00
                    // is 300 seconds, so JudgeResult 1 and allowed.
                    if ((dtNow - DateTime.Parse(sTime)).TotalSeconds > overtime)
                    {//大于60秒
                        mModiy.JudgeResult = 3;
                        flag = false;
                        DALCustomizedAcsVerification1.AddACSBlacklist(empid);//加入黑名单
                    }
                    else
                    {
                        mModiy.JudgeResult = 1;
                        flag = true;
                    }

                    // The start door and reader come from the stored entry; the end door and
                    // reader come from this swipe.
                    mModiy.SDoorID = doorID;
                    mModiy.SReader = Reader;
                }
                else
                {
                    // An exit with no open entry is allowed and recorded with JudgeResult 2.
                    mModiy.JudgeResult = 2;
                    flag = true;
                }
                DALCustomizedAcsVerification1.AddAcsInOutRecord1(mModiy);

                return flag;
            }
            catch (Exception ex)
            {
            }
            // Any exception refuses access.
            return false;

        }
    }
}
