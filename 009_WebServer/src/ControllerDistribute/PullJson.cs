/*
 * Defines door-parameter and command models, plus PullDataSource, which turns the rows DALHardware
 * returns for a controller ID into those models. Every MPullDoor value is kept as text, copied
 * from its row without conversion. The two loaders differ on failure: GetPullControlDoor returns
 * an empty list on any exception, while GetPullDoorTZ lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace WebServer.ControllerDistribute
{
    /// <summary>
    /// 门 读卡器 事件类 Json
    /// </summary>
    public class MPullDoor
    {
        /// <summary>
        /// 25200秒 开门时间
        /// </summary>
        public string OpenTime { get; set; }
        /// <summary>
        /// 设置关门延时：
        /// 当门过开门延长时间，没有被人打开门则检测超时自动锁门报警，如果设置为“0”则为常开状态，范围为0~86400秒，
        /// 也就是24小时内的任意时间段自动锁门。 
        /// </summary>
        public string CloseOutTime { get; set; }
        /// <summary>
        /// 30秒  超时开门报警
        /// </summary>
        public string DoorAlerm2Long { get; set; }
        /// <summary>
        /// 2：读者刷有效卡或开锁命令有效 读卡开门模式
        /// </summary>
        public string MCardsOpen { get; set; }
        /// <summary>
        /// 2：进开表示刷卡或键盘输入ID都进开颜色。读卡器有进出模式，当出读卡器刷卡时，不按出读卡颜色显示，而
        /// 按进读卡器颜色显示
        /// </summary>
        public string MCardsOpenInOut { get; set; }
        /// <summary>
        /// 0：无回回潜 控制器内有两个读卡器为一组进出有效，必须先刷完入口读卡器后，才可刷出口读卡器（可用于停车出回管
        /// 水）
        /// </summary>
        public string PassBack { get; set; }
        //对于49设置启用考勤：7表示不启用（此时刷卡不记考勤），8表示启用（此时刷卡记考勤）（如果此时参数项存在，以此时参
        //数为准，不再看围特权，围特权对云模块的考勤参数不启用）
        public string isKQ { get; set; }
        /// <summary>
        /// 30秒 开门锁装置 非法开门报警
        /// </summary>
        public string DoorAlarmTime { get; set; }
        /// <summary>
        /// 2：混合报警时开锁，开锁装置，开锁有效，有效 混合报警
        /// </summary>
        public string DoorAlarmMast { get; set; }
        /// <summary>
        /// 30秒 强制开门 强制门磁报警和强制开门设备报警时间
        /// </summary>
        public string AlarmTime { get; set; }
        /// <summary>
        /// 30秒 统一开门报警
        /// </summary>
        public string fireTime { get; set; }
        /// <summary>
        /// 0 胁迫密码
        /// </summary>
        public string DuressPIN { get; set; }
        /// <summary>
        /// 门地址
        /// </summary>
        public string DoorAddress { get; set; }
        /// <summary>
        /// 电梯按键权限
        /// </summary>
        public string LiftDoorJson { get; set; }
        public MPullDoor()
        {

        }
    }

    public class MPullCmd
    {
        public int ID { get; set; }
        public int Priority { get; set; }
        public uint EmployeeID { get; set; }
        public int ControlID { get; set; }
        public int DoorAddress { get; set; }
        public int DataIndex { get; set; }
        public int Command { get; set; }
        public string CmdHex { get; set; }
        public DateTime UpTime { get; set; }
        public DateTime RunTime { get; set; }
        public string RunResult { get; set; }
        public int Result { get; set; }
        public int Finished { get; set; }

        public MPullCmd()
        {

        }
    }
    public class PullDataSource
    {
        /// <summary>
        /// 根据控制器ID获取拉取门数据
        /// </summary>
        /// <param name="ControllerID"></param>
        /// <returns></returns>
        public static List<MPullDoor> GetPullControlDoor(string ControllerID)
        {
            // A missing or null column makes the direct ToString calls throw. The catch then
            // discards every row already read, so the caller gets an empty list rather than a
            // partial one.
            try
            {
                List<MPullDoor> retList = new List<MPullDoor>();
                ArrayList list = DALHardware.GetPullControlDoor(ControllerID);
                MPullDoor m = null;
                // The foreach casts each element to Hashtable, so any other element type throws
                // and also ends in the empty list.
                foreach (Hashtable ht in list)
                {
                    m = new MPullDoor();
                    m.AlarmTime = ht["AlarmTime"].ToString();
                    m.CloseOutTime = ht["CloseOutTime"].ToString();
                    m.DoorAlarmMast = ht["DoorAlarmMast"].ToString();
                    m.DoorAlarmTime = ht["DoorAlarmTime"].ToString();
                    m.DoorAlerm2Long = ht["DoorAlerm2Long"].ToString();
                    m.DuressPIN = ht["DuressPIN"].ToString();
                    m.fireTime = ht["fireTime"].ToString();
                    m.isKQ = ht["isKQ"].ToString();
                    m.MCardsOpen = ht["MCardsOpen"].ToString();
                    m.MCardsOpenInOut = ht["MCardsOpenInOut"].ToString();
                    m.OpenTime = ht["OpenTime"].ToString();
                    m.PassBack = ht["PassBack"].ToString();
                    m.DoorAddress = ht["DoorAddress"].ToString();
                    // LiftDoorJson alone is read through APExternal.ToString with an empty-string
                    // default rather than a direct ToString call.
                    m.LiftDoorJson = APExternal.ToString(ht["LiftDoorJson"], "");
                    retList.Add(m);
                }
                return retList;
            }
            catch (Exception)
            {
                return new List<MPullDoor>();
            }
        }

        public static List<RDoorTZ> GetPullDoorTZ(string ControllerID)
        {
            List<RDoorTZ> list = new List<RDoorTZ>();
            // The controller ID goes to DALHardware.GetDoorTZ as the ControllerID entry of a
            // parameter table.
            Hashtable pars = new Hashtable();
            pars["ControllerID"] = ControllerID;
            ArrayList arr = DALHardware.GetDoorTZ(pars);
            RDoorTZ m = null;
            // Each row becomes one RDoorTZ built from its table. With no try block, a failing
            // query or row throws to the caller instead of yielding an empty list.
            foreach (Hashtable ht in arr)
            {
                m = new RDoorTZ(ht);
                list.Add(m);
            }
            return list;
        }
    }
}
