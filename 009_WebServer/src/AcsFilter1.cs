/*
 * Decides whether a card swipe may pass by tracking each employee's door timestamps in a database
 * row through DAAcsFilter1. The constructor reads comma-separated controller serial lists for
 * Door1 to Door8, plus two minute limits, from INI/AcsFilter1.ini under the application base
 * directory. IsPassAcs looks up the employee's row and routes by which list holds the swiping
 * controller's serial. Door1 controllers create or refresh the row and always pass. Door3 and
 * Door4 controllers require a same-day or overnight Door1 swipe and, for reader 0, a recent swipe
 * at the paired door. Every other serial needs only the Door1 check.
 */
using System.Data.SqlClient;
using WebServer.Controller.AcsPowerFilter.ACS1;
using System;
using System.Data;
using AcsSystem;
using System.Collections;



namespace WebServer
{
    /// <summary>
    /// Http访问过滤类
    /// </summary>
    public class AcsFilter1 : AcsFilterBase
    {
        /// <summary>
        /// Each table is keyed by controller serial with value 1; lookups test only whether the key
        /// is present.
        /// </summary>
        Hashtable controller1Serial = new Hashtable();
        Hashtable controller3Serial = new Hashtable();
        Hashtable controller4Serial = new Hashtable();
        Hashtable controller2Serial = new Hashtable();
        Hashtable controller5Serial = new Hashtable();
        Hashtable controller6Serial = new Hashtable();
        Hashtable controller7Serial = new Hashtable();
        Hashtable controller8Serial = new Hashtable();
        /// <summary>
        /// Minute limits for the paired-door check; 5 is the fallback passed to APExternal.ToInt
        /// and stays if reading the file throws.
        /// </summary>
        int door3ToDoor4Time = 5;
        int door4ToDoor3Time = 5;
        DAAcsFilter1 dAAcsFilter1 = new DAAcsFilter1();
        #region initAcsFilter
        public AcsFilter1()
        {
            // Any failure while reading the INI file is swallowed, leaving the serial tables empty
            // or partly filled and the limits at 5.
            try
            {
                string filepathnew = System.AppDomain.CurrentDomain.BaseDirectory + "INI/AcsFilter1.ini";

                TALSATOR.IniHandle file = new TALSATOR.IniHandle(filepathnew);

                string sectionName = "base";
                SetcontrollerSerial(controller1Serial, file.IniReadValue(sectionName, "Door1"));
                SetcontrollerSerial(controller2Serial, file.IniReadValue(sectionName, "Door2"));
                SetcontrollerSerial(controller3Serial, file.IniReadValue(sectionName, "Door3"));
                SetcontrollerSerial(controller4Serial, file.IniReadValue(sectionName, "Door4"));
                SetcontrollerSerial(controller5Serial, file.IniReadValue(sectionName, "Door5"));
                SetcontrollerSerial(controller6Serial, file.IniReadValue(sectionName, "Door6"));
                SetcontrollerSerial(controller7Serial, file.IniReadValue(sectionName, "Door7"));
                SetcontrollerSerial(controller8Serial, file.IniReadValue(sectionName, "Door8"));
                door3ToDoor4Time = APExternal.ToInt(file.IniReadValue(sectionName, "door3ToDoor4Time"),5);
                door4ToDoor3Time = APExternal.ToInt(file.IniReadValue(sectionName, "door4ToDoor3Time"),5);
            }
            catch
            {
            }

        }
        /// <summary>
        /// 权限控制准备 读取配置文件数据
        /// </summary>
        /// <param name="data">Hashtable哈希表数据</param>
        /// <param name="strSerial">逗号分隔的控制器序列号</param>
        void SetcontrollerSerial(Hashtable data,string strSerial)
        {
            try
            {
                // An empty value adds nothing. Otherwise each comma-separated piece becomes a key
                // exactly as written, without trimming: "A1,B2" gives "A1" and "B2", while "A1,
                // B2" gives "A1" and " B2". Duplicates just overwrite.
                if (strSerial == "")
                    return;
                string[] ss = strSerial.Split(new char[] { ',' });
                foreach (string item in ss)
                {
                    data[item] = 1;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("SetcontrollerSerial:"+ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// 重写父类 是否通过权限控制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool IsPassAcs(Hashtable data)
        {
            #region 参数

            //取接收参数到站点后的值
            string serial = data["Serial"].ToString();
            string empid = APExternal.ToString(data["EmpID"].ToString(),"");
            // Reader 0 selects the paired-door time check in the Door3 and Door4 handlers. A
            // non-numeric value, or one outside 0-255, throws out of IsPassAcs.
            byte reader = byte.Parse(data["Reader"].ToString());
      

            // The employee's tracking row; the handlers read only Rows[0].
            DataTable dt = dAAcsFilter1.GetDZAcsFilter1(empid);
            #endregion
            #region 控制器权限处理

            // When a serial appears in several lists, Door1 takes precedence over Door3, and Door3
            // over Door4.
            if (controller1Serial[serial]!= null)
            {
                return Controller1SerialHandle(dt, empid);
            }
            else if (controller3Serial[serial] != null)
            {
                return Controller3SerialHandle(dt, empid, reader);
            }
            else if (controller4Serial[serial] != null)
            {
                return Controller4SerialHandle(dt, empid, reader);
            }
            else
            {
                return Controller25678SerialHandle(dt, empid);
            }
        }
        #endregion
        #region private 函数

        /// <summary>
        /// Door1 controllers always admit. An existing row gets its Door1 time refreshed; otherwise
        /// a new row is created, which the other doors' checks then rely on.
        /// </summary>
        private bool Controller1SerialHandle(DataTable dt,string empid)
        {
            if (dt.Rows.Count > 0)
            {
                dAAcsFilter1.UpdateDoor1Time(empid);
            }
            else//可通行
            {
                dAAcsFilter1.SetDZAcsFilter1(empid);
            }
            return true;
        }

        /// <summary>
        /// Door3 needs a valid Door1 swipe. On reader 0 it passes only if Door4Time is at most
        /// door4ToDoor3Time minutes ago. For example, with a limit of 5, a Door4 swipe 6 minutes
        /// earlier is refused. When it passes, it calls UpdateDoor34Time. Any other reader records
        /// the Door3 time and passes. No row means refusal.
        /// </summary>
        private bool Controller3SerialHandle(DataTable dt, string empid,byte reader)
        {
            if (dt.Rows.Count > 0)
            {
                if (IsDoor1AcsToday(dt))//可通行
                {
                    if (reader == 0)//下刷
                    {
                        DateTime oneTime = DateTime.Parse(dt.Rows[0]["Door4Time"].ToString());
                        if ((DateTime.Now - oneTime).TotalMinutes > door4ToDoor3Time)
                            return false;
                        dAAcsFilter1.UpdateDoor34Time(empid);
                    }
                    else
                    {
                        dAAcsFilter1.UpdateDoor3Time(empid,DateTime.Now);
                    }
                    return true;
                }
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Mirrors the Door3 handler: reader 0 checks Door3Time against door3ToDoor4Time, and other
        /// readers record the Door4 time.
        /// </summary>
        private bool Controller4SerialHandle(DataTable dt, string empid, byte reader)
        {
            if (dt.Rows.Count > 0)
            {
                if (IsDoor1AcsToday(dt))//可通行
                {
                    if (reader == 0)//下刷
                    {
                        DateTime oneTime = DateTime.Parse(dt.Rows[0]["Door3Time"].ToString());
                        if ((DateTime.Now - oneTime).TotalMinutes > door3ToDoor4Time)
                            return false;
                        dAAcsFilter1.UpdateDoor34Time(empid);
                    }
                    else
                    {
                        dAAcsFilter1.UpdateDoor4Time(empid, DateTime.Now);
                    }
                    return true;
                }
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Serials outside the Door1, Door3 and Door4 lists pass only on a valid Door1 swipe, which
        /// then triggers UpdateDoor34Time.
        /// </summary>
        private bool Controller25678SerialHandle(DataTable dt, string empid)
        {
            if (dt.Rows.Count > 0)
            {
                if (IsDoor1AcsToday(dt))//可通行
                {
                    dAAcsFilter1.UpdateDoor34Time(empid);
                    return true;
                }
                else
                    return false;
            }
            return false;
        }
        /// <summary>
        /// 是否为当天打卡
        /// </summary>
        private bool IsDoor1AcsToday(DataTable dt)
        {
            // A Door1 swipe counts if it was today, or yesterday strictly between 23:30:00 and
            // 23:59:59 while the current time is not past 09:00. For example, a swipe yesterday at
            // 23:45 passes at 08:30 but fails at 09:10, and a swipe yesterday at 22:00 always
            // fails.
            try
            {
                DateTime oneTime = DateTime.Parse(dt.Rows[0]["Door1Time"].ToString());
                //当日刷卡日期
                string YMD = oneTime.ToString(AcsTime.TimeShortFormat);
                //当日日期 yyyy-MM-dd
                string YMDNow = DateTime.Now.ToString(AcsTime.TimeShortFormat);
                //昨日日期 yyyy-MM-dd
                string YMDZ = DateTime.Now.AddDays(-1).ToString(AcsTime.TimeShortFormat);

                // Dates are compared as strings formatted with AcsTime.TimeShortFormat, so only
                // the day decides the branch.
                if (YMD == YMDNow)//判断是否为当天打卡
                {
                    return true;
                }
                else if (YMD == YMDZ)//是否为昨天打卡--包含隔夜打卡 
                {

                    //昨日23:30-今日9：00 可通行
                    //设今日时间为9:00
                    DateTime timeToday = DateTime.Parse(DateTime.Now.ToString(AcsTime.TimeShortFormat + " 09:00:00"));
                    //获取今日时间的时间段
                    TimeSpan TToday = timeToday.TimeOfDay;
                    //判断当前时间是否超过指定时间点
                    if (DateTime.Now.TimeOfDay > TToday)
                        return false;

                    //昨日23:30:00
                    string strTodayMin = DateTime.Now.AddDays(-1).ToString(AcsTime.TimeShortFormat) + " 23:30:00";
                    //昨日23:59:59
                    string strTodayMax = DateTime.Now.AddDays(-1).ToString(AcsTime.TimeShortFormat) + " 23:59:59";

                    // Only the time-of-day parts of these bounds are used; a swipe at exactly
                    // 23:30:00 or 23:59:59 fails because both comparisons are strict.
                    DateTime TodayMin = DateTime.Parse(strTodayMin);
                    TimeSpan TMin = TodayMin.TimeOfDay;
                    DateTime TodayMax = DateTime.Parse(strTodayMax);
                    TimeSpan TMax = TodayMax.TimeOfDay;

                    //刷卡时间段
                    TimeSpan TTimedt = oneTime.TimeOfDay;


                    if (TTimedt > TMin && TTimedt < TMax)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (MyException)
            {
                return false;
            }

        }
        #endregion
    }
}
