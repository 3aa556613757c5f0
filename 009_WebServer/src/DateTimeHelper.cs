/*
 * Computes month and day boundaries for monthly attendance figures, working on the date part of
 * the value.
 */
using System;

namespace WebServer
{
    /// <summary>
    /// 日期计算（考勤按月统计）
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// 当月第一天 00:00:00
        /// </summary>
        public static DateTime FirstDayOfMonth(DateTime date)
        {
            // The time of day is dropped. Because the result is built from year and month only,
            // its Kind is Unspecified.
            return new DateTime(date.Year, date.Month, 1);
        }

        /// <summary>
        /// 当月最后一天 00:00:00
        /// </summary>
        public static DateTime LastDayOfMonth(DateTime date)
        {
            // Any day in February of a leap year gives the first of February, then the first of
            // March, then the 29th. The time stays at midnight.
            return FirstDayOfMonth(date).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// 当天 23:59:59
        /// </summary>
        public static DateTime DateTimeTo235959(DateTime date)
        {
            // The next midnight minus one second, so any time on a given day maps to that day's
            // last second.
            return date.Date.AddDays(1).AddSeconds(-1);
        }
    }
}
