/*
 * Decides whether an employee may pass a door at this moment, using the door-time rows for the
 * access group, employee and door. The first row that fits the reader, today's clock window, the
 * holiday list, the weekday flags and the anti-passback rule grants access. Every refusing row
 * records its reason in eventType, so after a refusal the caller gets the reason of the last row
 * checked. A null table gives 2. An empty table leaves eventType unchanged, so the caller's
 * starting value stands.
 */
using APBase;
using AcsSystem;
using System;
using System.Data;
using WebServer.HttpCard.Acs.AcsTimeSystem;

namespace WebServer.HttpCard.Acs
{
    public class AcsVerificationHandle
    {
        /// <summary>
        /// 进出门判断
        /// </summary>
        /// <param name="employeeID"></param>
        /// <param name="accessID"></param>
        /// <param name="doorID"></param>
        /// <param name="Reader"></param>
        /// <param name="InAndOut"></param>
        /// <returns></returns>
        public static bool Verification(int employeeID, int accessID, int doorID, int Reader,int InAndOut,ref int eventType)
        {
            DataTable dataTable = MemoryTBHandle.AcsHandle.GetDoorTime2(accessID, employeeID, doorID);
            if (dataTable == null)
            {
                eventType = 2;
                return false;
            }
            DateTime fTime = DateTime.Now;
            foreach (DataRow dr in dataTable.Rows)
            {
                int group = APExternal.ToInt(dr["Group"], 0);
                int Holiday = APExternal.ToInt(dr["Holiday"], 0);
                // Group 100 rows apply only to reader 0 and group 101 rows only to reader 1; a row
                // for the other reader is ignored without touching eventType.
                if (group == 100 && Reader == 1)
                {
                    continue;
                }
                if (group == 101 && Reader == 0)
                {
                    continue;
                }
                // Both ends are moved onto today's date so that only clock times are compared.
                // Because the comparison below is strict, a swipe exactly at FrmTime or ToTime
                // falls outside the window.
                DateTime dtFrmTime =DateTime.Parse(fTime.ToString(AcsTime.TimeShortFormat) +" "+DateTime.Parse(dr["FrmTime"].ToString()).ToString("HH:mm:ss"));
                DateTime dtToTime =  DateTime.Parse(fTime.ToString(AcsTime.TimeShortFormat) + " " + DateTime.Parse(dr["ToTime"].ToString()).ToString("HH:mm:ss"));
                if (!(fTime > dtFrmTime && fTime < dtToTime))
                {
                    eventType = 3;
                }
                else
                {
                    // Rows with Holiday other than 1 are refused when their group has a holiday
                    // entry at the current moment.
                    if (Holiday != 1)
                    {
                        DataTable dtGroup = Mediator.GetMediator().GetGroupHolidayList(group.ToString(), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        if (dtGroup.Rows.Count > 0)
                        {
                            eventType = 3;
                            continue;
                        }
                    }
                    int week = (int)DateTime.Today.DayOfWeek;
                    // DayOfWeek gives Sunday 0, so Sunday is remapped to 7 and the columns
                    // Week1..Week7 run Monday to Sunday. For example, a Sunday reads Week7.
                    week = week == 0 ? 7 : week;
                    int Week = APExternal.ToInt(dr["Week" + week.ToString()], 0);
                    if (Week == 0)
                    {
                        eventType = 0;
                    }
                    else
                    {
                        int PassBack = APExternal.ToInt(dr["PassBack"], 0);
                        // With anti-passback on, a reader that matches the employee's recorded
                        // InAndOut value is refused, giving 6 on reader 0 and 7 on reader 1; any
                        // other case grants access at once.
                        if (PassBack == 1 && Reader==InAndOut)
                        {
                            eventType = Reader == 0 ? 6 : 7;
                        }
                        else
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
