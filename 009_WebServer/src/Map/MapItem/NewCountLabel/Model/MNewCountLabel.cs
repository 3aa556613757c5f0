/*
 * Holds one map object's label settings, its filter and its live count. EmpIDList keys are the
 * people counted now, so its size is the distinct headcount. EmpCount is a separate total that
 * rises on every add, falls only in DeleteMapOneCountEmp, and is reset by the handlers. Adds and
 * removes by ID lock EmpIDList itself.
 */
using System;
using System.Collections.Generic;

namespace WebServer.Map.MapItem.NewCountLabel.Model
{
    public class MNewCountLabel
    {
        public MNewCountLabel()
        {

            // EmpIDList is not created here. Load assigns it before any AddMapCountEmpID call, and
            // that lock would fail on null.
            EmpList = new Dictionary<string, List<MMapCountEmp>>();
            EmpCount = 0;
        }
        public string mapObjID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string UserID
        {
            get;
            set;
        }
        public string MapType
        {
            get;
            set;
        }

        public MMapSize MapSize
        {
            get;
            set;
        }
        public MMapString MapString
        {
            get;
            set;
        }
        public MMapFilter Filter
        {
            get;
            set;
        }

        public Dictionary<string, List<MMapCountEmp>> EmpList
        {
            get;
            set;
        }
        public Dictionary<string, int> EmpIDList
        {
            get;
            set;
        }
        public int EmpCount
        {
            get;
            set;
        } 
        #region dochange
        /// <summary>
        /// 一条刷卡记录实时记录添加到此人的统计判断当中
        /// </summary>
        /// <param name="empid"></param>
        public void AddMapCountEmpID(string empid)
        {
            lock (EmpIDList)
            {
                // Indexer assignment makes a repeated ID a no-op for the distinct count, yet
                // EmpCount still grows. Adding "E1" twice gives EmpIDList.Count 1 and EmpCount 2.
                EmpIDList[empid] = 0;
                EmpCount++;
            }
             
        }
        public void DeleteMapCountEmpID(string empid)
        {
            lock (EmpIDList)
            {
                // Removing an absent ID does nothing, and EmpCount is left unchanged either way.
                EmpIDList.Remove(empid);
            }
        }

        /// <summary>
        /// 一条刷卡记录实时记录添加到此人的统计判断当中
        /// </summary>
        /// <param name="dr"></param>
        public void AddMapCountEmp(System.Data.DataRow dr)
        {
            try
            {
                // Only the running total changes; the row itself is never read.
                EmpCount++;
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
            }

        }

        /// <summary>
        /// 删除一个人在此地图对象下的计数
        /// </summary>
        /// <param name="empid"></param>
        public void DeleteMapOneCountEmp(string empid)
        {

            // Works on EmpList, not EmpIDList. It drops this person's oldest entry and lowers
            // EmpCount by one; a person with no entry causes no change.
            if (!EmpList.ContainsKey(empid))
                return;
            var emplist = EmpList[empid];
            if (emplist.Count > 0)
            {
                EmpCount--;
                emplist.RemoveAt(0);
            }
        }

        #endregion
    }
}
