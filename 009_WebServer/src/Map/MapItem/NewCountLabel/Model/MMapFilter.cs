/*
 * Parses a map object's filter settings into six string lists (event type, department, door, job,
 * person, controller) and tests events against them. SetMapFilter resets every list, decodes a
 * hashtable and splits each entry. IsMapFilter lets an event through only when each non-empty list
 * contains the matching value, so an empty list places no restriction on that field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WebServer.Map.MapItem.NewCountLabel.Model
{
    /// <summary>
    /// 地图对象统计人员的过滤条件
    /// </summary>
    public class MMapFilter
    {
        //过滤事件列表
        public List<string> EventType
        {
            get;
            private set;
        }

        //过滤部门
        public List<string> Dept
        {
            get;
            private set;
        }


        //过滤门
        public List<string> Door
        {
            get;
            private set;
        }

        //过滤岗位
        public List<string> Job
        {
            get;
            private set;
        }

        //过滤人员
        public List<string> Emp
        {
            get;
            private set;
        }
        public List<string> Control
        {
            get;
            private set;
        }
        public MMapFilter()
        {

            

            // Load runs here so every list starts empty rather than null, which lets callers walk
            // Control and Door without a null check.
            Load();
        }

        private void Load()
        {
            EventType = new List<string>( );
            Dept = new List<string>( );
            Door = new List<string>( );
            Job = new List<string>( );
            Emp = new List<string>( );
            Control = new List<string>( );
        }
        public void SetMapFilter(string strMapFilter)
        {
            // Reset first, so a string that fails to decode leaves all six lists empty (no
            // filtering) instead of keeping an older filter.
            Load();
            var mapfilter = APExternal.Decode(strMapFilter) as Hashtable;
            if (mapfilter == null)
                return;

            EventType = SetFilterValue(APExternal.ToString(mapfilter["EventType"], ""));
            Dept = SetFilterValue(APExternal.ToString(mapfilter["Dept"], ""));
            Door = SetFilterValue(APExternal.ToString(mapfilter["Door"], ""));
            Job = SetFilterValue(APExternal.ToString(mapfilter["Job"], ""));
            Emp = SetFilterValue(APExternal.ToString(mapfilter["Emp"], ""));
            Control = SetFilterValue(APExternal.ToString(mapfilter["Control"], ""));
        }

        /// <summary>
        /// Turns a bracketed comma list into entries. For example "[3,5,,7]" gives "3", "5", "7":
        /// the brackets are stripped and empty pieces are dropped. Spaces are kept, so "3, 5"
        /// yields " 5", which will not match "5". Null or empty input gives an empty list.
        /// </summary>
        private List<string> SetFilterValue(string value)
        {
            List<string> list = new List<string>();
            try
            {
                if (String.IsNullOrEmpty(value))
                    return list;
                value = value.Replace("[", "");
                value = value.Replace("]", "");
                var aryValue = value.Split(',');
                foreach (var av in aryValue)
                {
                    if (av != "")
                        list.Add(av);
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        /// <summary>
        /// Returns false at the first field whose list is non-empty and lacks the given value. For
        /// example, Dept ["3"] with strDept "4" rejects the event even when every other list
        /// matches.
        /// </summary>
        public bool IsMapFilter(string strEventType,
                               string strDept,
                               string strDoor,
                               string strJob,
                               string strEmp,
                               string strControl)
        {
            // 不在事件列表中
            if (isFilter(EventType, strEventType))
                return false;
            else if (isFilter(Dept, strDept))
                    return false;
            else if (isFilter(Door, strDoor))
                    return false;
            else if (isFilter(Job, strJob))
                    return false;
            else if (isFilter(Emp, strEmp))
                    return false;
            else if (isFilter(Control, strControl))
                    return false;

            return true;
        }
        /// <summary>
        /// 在区域对象中
        /// </summary>
        /// <param name="list"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool isFilter(List<string> list, string value)
        {
            // True means the value is excluded. A null or empty list never excludes; otherwise
            // only a value absent from the list does, by exact case-sensitive string equality.
            if (list == null || list.Count == 0)
                return false;
            else
                return list.Contains(value)==false;
        }
        /// <summary>
        /// Unlike isFilter, an empty Control list matches nothing here, so the area handler drops
        /// map objects that list no controllers.
        /// </summary>
        public bool IsContainsControlFilter(string controlID)
        {
            if (Control == null || Control.Count == 0)
                return false;
            else
                return Control.Contains(controlID);
        }
    }
}
