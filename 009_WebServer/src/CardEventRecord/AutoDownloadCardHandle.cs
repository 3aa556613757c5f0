/*
 * Pushes one swiping employee's access data back to the controller that reported the event.
 * CardEventRecordShowUI runs this first for each queued event. It acts only when all of these
 * hold: the event carries employee data, the mediator marks the event type as needing a download,
 * auto-download is set to 1, the event is within a minute of now, and the card passes the
 * mediator's enabled, end-date and deleted check.
 */
using System;
using System.Collections;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord
{
    /// <summary>
    /// 自动下载卡
    /// </summary>
    public class AutoDownloadCardHandle
    {
        static Mediator mediator = Mediator.GetMediator();

        public static void AutoDownloadCard(MTEvent mte)
        {
            if (mte.EmpData == null || mte.EmpData.Count == 0)
            {
                return;
            }
            //判断事件是自动下载卡的
            if (Mediator.GetMediator().EventIsNeedDown(Convert.ToByte(mte.EventType)) && AcsSystem.GlobalAPConfig.BaseController.DataModel.IsAutoDownload == 1)
            {
                //判断事件时间是近一分钟内的
                if (Math.Abs((DateTime.Now - mte.EventTime).TotalSeconds) <= 60)
                {//判断卡是可用的
                    bool cardIsCanDownLoad = Mediator.GetMediator().EmpCanDown(Convert.ToBoolean(mte.EmpData["EmpEnable"]),
                        APExternal.ToDate(mte.EmpData["EndDate"], DateTime.Now), Convert.ToBoolean(mte.EmpData["Deleted"]));
                    if (cardIsCanDownLoad)
                    {
                        //刷新权限
                        MemoryTBHandle.TAcsData.Load();
                        ArrayList arr = new ArrayList();
                        arr.Add(mte.EmpData);
                        mediator.SentEmpAcsData(mte.ControlID.ToString(), mte.Serial, arr);
                    }
                }
            }
        }
    }
}
