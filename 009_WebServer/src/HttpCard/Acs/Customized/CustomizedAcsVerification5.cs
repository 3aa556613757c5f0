/*
 * Adds a pre-check for entries only. An entry passes only if an event for the same card was logged
 * within the last inDoorTime seconds, and the first row returned must come from a controller whose
 * name contains "JD". Exits always pass. The constructor reads the window length from a text file,
 * and 180 seconds stays in force if reading fails.
 */
using AcsSystem;
using System;
using System.Data;
using System.Linq;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    public class CustomizedAcsVerification5 : BaseCustomizedAcsVerification
    {
        private NewBaseLog newBaseLog = new NewBaseLog("CustomizedAcsVerification5", 2);
        /// <summary>
        /// Window length in seconds that is looked back over for the earlier event.
        /// </summary>
        private int inDoorTime = 180;//多长时间内，是否有开门操作，判断进出

        public CustomizedAcsVerification5()
        {
            try
            {
                string strTime = "";
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "INI\\CustomizedAcsVerification5.txt";
                // 尝试打开文件并捕获异常
                try
                {
                    // This probe only logs why the file can or cannot be opened. The read below
                    // still runs, and when it throws, the outer catch keeps the default of 180.
                    using (System.IO.FileStream fs = System.IO.File.OpenRead(filePath))
                    {
                        newBaseLog.SetLog("有权限读取文件。", false);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    newBaseLog.SetLog("没有权限读取文件。", false);
                }
                catch (System.IO.FileNotFoundException)
                {
                    newBaseLog.SetLog("文件不存在。", false);
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    newBaseLog.SetLog("目录不存在。", false);
                }
                catch (Exception ex)
                {
                    newBaseLog.SetLog("发生错误: " + ex.Message, false);
                }
                strTime = System.IO.File.ReadAllText(filePath);              
                // Text that is not an integer falls back to 180. For example, a file containing
                // 300 gives a 300-second window.
                inDoorTime = APBase.APExternal.ToInt(strTime,180);
                newBaseLog.SetLog(string.Format("filePath={0},strTime={1},inDoorTime={2}", filePath, strTime, inDoorTime), true);
            }
            catch (Exception ex)
            {
                newBaseLog.SetLog(ex.ToString(), false);//监控看下是否可用
            }
        }

        public override bool Verification(MHttpControl mHttpControl, MHttpEmployee mEmp)
        {
            if (mHttpControl.Reader == 1)//只判断进门出门时，出门不判断
            {
                newBaseLog.SetLog("出门，不判断逻辑",true);
                return true;
            }
            var dt =DateTime.Now;
            // With the default of 180, only events since three minutes before now are searched.
            dt=dt.AddSeconds(-inDoorTime);
            string time = dt.ToString(AcsTime.TimeLongFormat);

            // No earlier event for this card in the window refuses the entry with 28.
            DataTable dt1 = DALEvent.QueryTimeInDoorEvent(time, mEmp.CardNo);
            if (dt1 == null || dt1.Rows.Count == 0)
            {
                mHttpControl.EventType = 28;
                newBaseLog.SetLog("查询出没有测试静电 直接拒绝", false);
                return false;
            }
            // Only the first returned row is checked, so the result depends on the row order of
            // QueryTimeInDoorEvent.
            DataRow dr = dt1.Rows[0];
            string controlName = APBase.APExternal.ToString(dr["ControlName"], "");
            // The match is case-sensitive; a first row from any other controller also gives 28.
            if(!controlName.Contains("JD"))
            {
                mHttpControl.EventType = 28;
                return false;
            }
            newBaseLog.SetLog("time=" + time,false);
            return true;
        }
    }
}
