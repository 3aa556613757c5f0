/*
 * Holds incoming events in one in-memory list and hands each user the ones their area and
 * department rights allow. AddEvent appends under a lock on the list, and GetEvent reads under the
 * same lock. Index 0 returns only the newest event, while a larger index returns every later event
 * whose HasData is set. Each event is checked against the user's area and department lists from
 * the mediator, and its ShowLive flag is then set from the user's live filter. GetSendToWebSocket
 * skips these checks, forces ShowLive on and encodes the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    public class TEventList
    {
        /// <summary>
        /// Append-only list shared by writers and readers; every access inside a method locks this
        /// list object.
        /// </summary>
        private List<REvent> list;
        private Mediator mediator;

        public TEventList(Mediator _meditaor)
        {
            mediator = _meditaor;

            list = new List<REvent>();

        }

        /// <summary>
        /// 增加一条记录
        /// </summary>
        /// <param name="data"></param>
        public void AddEvent(REvent data)
        {
            lock (list)
            {
                this.list.Add(data);
            }
        }


        public ArrayList GetEvent(string UserID, int index)
        {
            ArrayList data = new ArrayList();
            // Count is read before the lock is taken; an index at or past the end returns an empty
            // list, e.g. Count 5 with index 5.
            if (index >= list.Count)
                return data;
         
            if (index == 0)
            {
                lock (list)
                {
                    if (list.Count > 0)
                    {
                        // Only the last element is considered, and its HasData is cleared before
                        // the user checks run, so the flag is cleared whether or not the event is
                        // returned.
                        int i = list.Count - 1;
                        REvent value = list[i];
                        value.HasData = false;
                        AddEventToShow(UserID, ref data, value);
                    }
                }
            }
            else
            {
                lock (list)
                {
                    // j captures Count once, so with index 3 and Count 6 elements 3, 4 and 5 are
                    // scanned.
                    for (int i = index, j =  list.Count; i < j; i++)
                    {
                        REvent value = list[i];
                        if (value.HasData)
                        {
                            AddEventToShow(UserID, ref data, value);
                        }
                    }
                }                
            }
           
            return data;
        }


        public void AddEventToShow(string UserID, ref ArrayList data, REvent value)
        {
            if (GetEventObj(UserID, ref value))
            {
                // Only the inner Event object goes into the result, not the REvent wrapper.
                data.Add(value.Event);
            }
        }

        public string GetSendToWebSocket(REvent value)
        {
            // ShowLive is overwritten to true here regardless of any user live filter applied
            // earlier.
            value.Event.ShowLive = true; //强制推送到现场监控
            bool HasSend = true;
            if (HasSend)
            {
                return APExternal.Encode(value.Event);
            }
            return "";
        }

        /// <summary>
        /// 检查该REvent是否满足当前权限用户要求。
        /// 如果满足，则在发送前处理须获取人员及后面的权限及参数的转换处理。
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool GetEventObj(string UserID, ref REvent value)
        {
            ArrayList AreaArry = mediator.GetUserAreaArry(UserID);
            // An empty area list means no area restriction; otherwise the event's AreaID must
            // match some entry's "id".
            if (AreaArry.Count > 0)
            {
                if (!DBUtil.ScanInArray(AreaArry, "id", value.Event.AreaID))
                {
                    return false;
                }
            }
            ArrayList Depts = mediator.GetUserDeptArry(UserID);
            if (DeptartIsNullOrNotIn(Depts, value))
            {
                return false;
            }
            string filter = mediator.GetLiveFilter(UserID);
            // The live filter only sets ShowLive; it never excludes the event, since inclusion is
            // decided by the area and department checks alone.
            value.Event.ShowLive = mediator.Filter(filter, value.Event);
            return true;
        }

        private bool DeptartIsNullOrNotIn(ArrayList Depts, REvent value)
        {
            // Rejects only when all four hold, so alarms, events with EmployeeID 0 or below, and
            // users with no department list always pass; DeptID is compared as a string against
            // each "id".
            if (!value.isAlarm
                && value.Event.Emp.EmployeeID > 0
                && Depts.Count > 0
                && !DBUtil.ScanInArray(Depts, "id", Convert.ToString(value.Event.Emp.DeptID))
                ) return true;
            return false;
        }
    }
}
