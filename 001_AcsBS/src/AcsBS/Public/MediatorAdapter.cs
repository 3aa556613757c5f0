/*
 * Extension methods on Mediator that expose the names callers expect and forward to Mediator's
 * existing methods or straight to DAL classes. Each single-column employee batch edit calls
 * BatchEditEmps with the column name, the value converted to that column's type, and the selected
 * employees in data. The controller and map reads encode DAL results as JSON. SaveTokenAKSK
 * replaces the stored AK/SK row for a controller and then reloads the AK/SK cache.
 */
using System;
using System.Collections;
using WebServer;

namespace AcsBS
{
    /// <summary>
    /// ServiceInterface 的适配: Da* 类调用的名称在 Mediator 中以其它形式存在时, 在此转接
    /// </summary>
    public static class MediatorAdapter
    {
        #region 考勤时段
        /// <summary>新增时段 → InsertTimeStand</summary>
        public static void InsertTsNode(this Mediator m, string json) { m.InsertTimeStand(json); }
        /// <summary>修改时段 → UpdateTimeStand</summary>
        public static void UpdateTsNode(this Mediator m, string json) { m.UpdateTimeStand(json); }
        /// <summary>删除时段 → DeleteTimeStand</summary>
        public static void RemoveTsNode(this Mediator m, string json) { m.DeleteTimeStand(json); }
        #endregion

        #region 人员
        /// <summary>重设员工编码 → ResetEmpID</summary>
        public static void ToResetEmpID(this Mediator m) { m.ResetEmpID(); }
        /// <summary>批量改部门(TEmployee.DeptID)</summary>
        public static string EditEmpsDept(this Mediator m, string UserID, object DeptID, object data)
        {
            // DeptID is converted to int so that BatchEditEmps<int> receives a typed value.
            return m.BatchEditEmps<int>("DeptID", UserID, data, APExternal.ToInt(DeptID));
        }
        /// <summary>批量改职务(TEmployee.JobID)</summary>
        public static string EditEmpsJob(this Mediator m, string UserID, object JobID, object data)
        {
            return m.BatchEditEmps<int>("JobID", UserID, data, APExternal.ToInt(JobID));
        }
        /// <summary>批量改有效期(TEmployee.EndDate)</summary>
        public static string EditEmpsEndDate(this Mediator m, string UserID, object EndDate, object data)
        {
            // The end date is converted to a DateTime, with the current time as the fallback.
            return m.BatchEditEmps<DateTime>("EndDate", UserID, data, APExternal.ToDate(EndDate, DateTime.Now));
        }
        /// <summary>批量启用/停用(TEmployee.EmpEnable)</summary>
        public static string EditEmpsEnable(this Mediator m, string UserID, object Enable, object data)
        {
            // The enable flag is written as the int that ToBooleanValueInt produces.
            return m.BatchEditEmps<int>("EmpEnable", UserID, data, APExternal.ToBooleanValueInt(Enable));
        }
        /// <summary>批量改刷卡次数上限(TEmployee.MaxCardTimes)</summary>
        public static string EditEmpsTimes(this Mediator m, string UserID, object MaxNum, object data)
        {
            return m.BatchEditEmps<int>("MaxCardTimes", UserID, data, APExternal.ToInt(MaxNum));
        }
        /// <summary>清零已刷次数(TEmployee.CardTimesNow=0)</summary>
        public static string ClearEmpsTimes(this Mediator m, string UserID, object data)
        {
            // Clearing is a batch edit that writes 0 to CardTimesNow for each selected employee.
            return m.BatchEditEmps<int>("CardTimesNow", UserID, data, 0);
        }
        /// <summary>批量修改全部 → BatchAllEmp(要 Hashtable: JSON 先解码)</summary>
        public static string EditAll(this Mediator m, string UserID, object alldata, object DeptList)
        {
            // BatchAllEmp needs a decoded object, so JSON text is decoded first; data that is not
            // a string passes through unchanged.
            object data = alldata is string ? APExternal.Decode((string)alldata) : alldata;
            return m.BatchAllEmp(UserID, data, DeptList);
        }
        /// <summary>批量 ESD 模式 → DALEmployee</summary>
        public static void BatchEditEmpsESDMode(this Mediator m, string Mode, string jsonData)
        {
            // This method does not use the Mediator and calls DALEmployee directly.
            DALEmployee.BatchEditEmpsESDMode(Mode, jsonData);
        }
        #endregion

        #region 控制器
        /// <summary>控制器(JSON) → DALHardware.GetController</summary>
        public static string GetController(this Mediator m, object id)
        {
            // The id is turned into text before the lookup, and the result is returned as JSON.
            return APExternal.Encode(DALHardware.GetController(APExternal.ToString(id, "")));
        }
        /// <summary>AK/SK(JSON) → DALHardware.GetTokenAKSK</summary>
        public static string GetTokenAKSK(this Mediator m, object id)
        {
            return APExternal.Encode(DALHardware.GetTokenAKSK(APExternal.ToString(id, "")));
        }
        /// <summary>
        /// 保存 AK/SK: data {ID(控制器ID),AK,SK,Serial} 写入 TokenAKSK 后重载缓存; 返回 JSON {error,message}
        /// </summary>
        public static string SaveTokenAKSK(this Mediator m, object data)
        {
            Hashtable ret = new Hashtable();
            // Accepts either a Hashtable directly or JSON text that decodes to one.
            Hashtable row = data as Hashtable ?? APExternal.Decode(APExternal.ToString(data, "")) as Hashtable;
            // ID falls back to ControlID. With neither, the method returns error -1 and does not
            // touch the table.
            if (row == null || APExternal.ToString(row["ID"] ?? row["ControlID"], "") == "")
            {
                ret["error"] = -1;
                ret["message"] = "ID is empty";
                return APExternal.Encode(ret);
            }
            Hashtable param = new Hashtable();
            param["ID"] = APExternal.ToInt(row["ID"] ?? row["ControlID"]);
            param["AK"] = APExternal.ToString(row["AK"], "");
            param["SK"] = APExternal.ToString(row["SK"], "");
            param["Serial"] = APExternal.ToString(row["Serial"], "");
            // Any existing row for this id is deleted before the insert, so saving twice replaces
            // the row instead of adding a second one.
            DBSys.Execute("delete from TokenAKSK where ID=@ID", param);
            // ok reflects only the insert, and UpdateTime comes from the database clock.
            bool ok = DBSys.Execute("insert into TokenAKSK(ID,AK,SK,Serial,UpdateTime) values(@ID,@AK,@SK,@Serial,getdate())", param);
            // The AK/SK cache is reloaded whether or not the insert succeeded, so it matches the
            // table as it now stands.
            MemoryTBHandle.AKSK.Load();
            ret["error"] = ok ? 0 : -1;
            ret["message"] = "";
            return APExternal.Encode(ret);
        }
        /// <summary>控制器 ESD 参数 → DALHardware</summary>
        public static string GetControESDSetValues(this Mediator m, string ControlID)
        {
            return DALHardware.GetControESDSetValues(ControlID);
        }
        /// <summary>设置控制器 ESD 参数 → EditESDParam</summary>
        public static void ControESDSetValues(this Mediator m, string ControlID, string EsdData)
        {
            // Writing the ESD parameters is forwarded to the Mediator's EditESDParam.
            m.EditESDParam(ControlID, EsdData);
        }
        #endregion

        #region 地图
        /// <summary>
        /// 地图(JSON): nowMap 为地图 MapID, 为空时取第一张 → DALMap.GetMapByMId
        /// </summary>
        public static string GetMap(this Mediator m, string nowMap = "")
        {
            // nowMap is turned into text before the DAL call, and the map is returned as JSON.
            return APExternal.Encode(DALMap.GetMapByMId(APExternal.ToString(nowMap, "")));
        }
        #endregion
    }
}
