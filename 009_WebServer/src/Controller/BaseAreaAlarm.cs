/*
 * Fires the fire output of every controller linked to an area, at most once per 60 seconds.
 * Nothing happens unless linkage is switched on. Mode 2 of IsLinkageAllFireAlarm uses the
 * controller's whole area list and one global hold-off; other modes use one area and a hold-off
 * per area. Controllers come from DALHardware rows and are resolved through the Mediator.
 */
using System;
using System.Collections.Generic;
using AcsSystem;
using System.Data;
using System.Net.NetworkInformation;
namespace WebServer.Controller
{
    /// <summary>
    /// 區域聯動處理
    /// </summary>
    public class BaseAreaAlarm
    {
        /// <summary>
        /// Starts 60 seconds in the past, so the first all-area request is not held off.
        /// </summary>
        DateTime AvoidTime = DateTime.Now.AddSeconds(-60d);//回避時間
        /// <summary>
        /// Time of the last send for each area ID, used outside mode 2.
        /// </summary>
        private Dictionary<int, DateTime> AreaAvoidTime = new Dictionary<int, DateTime>();//存放各區域的回避時間
        /// <summary>
        /// 發送區域聯動
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="AreaID"></param>
        public virtual void SendAreaAlarm(int ControlID, int AreaID)
        {
            if (GlobalAPConfig.BaseController.DataModel.IsLinkageFireAlarm != 1)
            {
                return;
            }
            int linkMode = GlobalAPConfig.BaseController.DataModel.IsLinkageAllFireAlarm;
            // Only mode 1 rejects area IDs below 1. Other non-2 modes still query with such an ID.
            if (AreaID < 1 && linkMode == 1)
            {
                return;
            }
            //全區域聯動判斷需識別區域
            if (linkMode == 2)
            {
                // Example: if the last send was at t, a call at t+59 s returns here and a call at
                // t+60 s proceeds.
                if (DateTime.Now < AvoidTime.AddSeconds(60d))
                {
                    return;
                }
            }
            else if (AreaAvoidTime.ContainsKey(AreaID))
            {
                DateTime time = AreaAvoidTime[AreaID];
                if (DateTime.Now < time.AddSeconds(60d))
                {
                    return;
                }
            }
            DataTable dataTable = null;
            if (linkMode == 2)
            {
                //全區域聯動
                dataTable = DALHardware.GetAreaControl(ControlID);
            }
            else
            {
                //其它模式
                dataTable = DALHardware.GetAreaControl(ControlID, AreaID);
            }
            // Returning before the timestamps are updated means an area with no linked controllers
            // does not start a hold-off.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return;
            }
            Mediator mediator = Mediator.GetMediator();
            // Both timestamps are set in every mode, before any control is fired, so the hold-off
            // applies even if every SetFire call fails.
            AvoidTime = DateTime.Now;
            AreaAvoidTime[AreaID] = DateTime.Now;
            foreach (DataRow row in dataTable.Rows)
            {
                // A ControlID that cannot be converted becomes 0.
                int ControlIDAreaID = APExternal.ToInt(row["ControlID"], 0);
                APControl control = mediator.GetControlByID(ControlIDAreaID.ToString());
                try
                {
                    // Rows whose control has no data or has ControlID 0 are skipped.
                    if (control.Data == null || control.Data.ControlID == 0)
                    {
                        continue;
                    }
                    control.hardwareType.SetFire(control.Data, false, true);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
