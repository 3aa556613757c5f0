/*
 * Orders RRecEvent rows for an IComparer-based sort such as ArrayList.Sort, by a field name fixed
 * at construction. Compare casts both objects to RRecEvent and swaps them for any order other than
 * "asc", which reverses the whole result, tie-breakers included. Ties and unknown field names fall
 * back to KQDay, then EmployeeCode.
 */
using System;
using System.Collections;

namespace WebServer {
    public class DayWorkTimeCompare : IComparer {
        private string SortField;
        private string SortOrder;
        public DayWorkTimeCompare(string field, string Order) {
            SortOrder = Order;
            SortField = field;
        }
        int DoSorting(Object x, Object y) {
            int i = 0;
            // The check is exact and case-sensitive, so "ASC" or an empty order sorts descending.
            if (SortOrder == "asc") {
                i = DoSorting((RRecEvent)x, (RRecEvent)y);
            } else {
                i = DoSorting((RRecEvent)y, (RRecEvent)x);
            }
            return i;
        }

        int DoSorting(RRecEvent x, RRecEvent y) {
            int i = 0;
            switch (SortField) {
                case "KQDay":
                    // Returns directly, breaking date ties by EmployeeCode without the shared
                    // fallback below.
                    i = DateTime.Compare(x.KQDay, y.KQDay);
                    if (i == 0) return string.Compare(x.EmployeeCode, y.EmployeeCode);
                    else return i;
                case "CardNo":
                    i = string.Compare(x.CardNo, y.CardNo);
                    break;
                case "EmployeeCode":
                    i = string.Compare(x.EmployeeCode, y.EmployeeCode);
                    break;
                case "EmployeeName":
                    i = string.Compare(x.EmployeeName, y.EmployeeName);
                    break;
                case "AccessName":
                    i = string.Compare(x.AccessName, y.AccessName);
                    break;
                case "DeptName":
                    i = string.Compare(x.DeptName, y.DeptName);
                    break;
                case "JobName":
                    i = string.Compare(x.JobName, y.JobName);
                    break;
                case "Sex":
                    // Sex values are compared by their string form, not numerically.
                    i = string.Compare(x.Sex.ToString(), y.Sex.ToString());
                    break;
                case "worktime":
                    // The sign of the difference sets the order: worktime 480 against 450 gives
                    // 30, placing x after y in ascending order.
                    i = x.worktime - y.worktime;
                    break;
                case "Times":
                    i = x.Times - y.Times;
                    break;
                case "First":
                    i = string.Compare(x.First, y.First);
                    break;
                case "Last":
                    i = string.Compare(x.Last, y.Last);
                    break;
            }
            // An unmatched SortField leaves i at 0, so such rows sort by KQDay and then
            // EmployeeCode.
            if (i == 0)
                i = DateTime.Compare(x.KQDay, y.KQDay);
            else return i;
            if (i == 0)
                return string.Compare(x.EmployeeCode, y.EmployeeCode);
            else return i;
        }
        public int Compare(Object x, Object y) {
            return this.DoSorting(x, y);
        }
    }

}
