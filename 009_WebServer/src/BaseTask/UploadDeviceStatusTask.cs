/*
 * Posts controller status to a configured URL. Start clears the shared DControlStateData
 * dictionary. If uploading is enabled and the URL is non-empty, Start reloads the dictionary from
 * the database keyed by Serial and starts one loop; otherwise it sets IsRun false, which ends the
 * loop. Each second the loop sends entries marked IsUpdate == 1 that have door data. Every 200th
 * pass it sends every entry that has door data.
 */
using System;
using AcsSystem;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebServer.BaseTask.Model;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    public class UploadDeviceStatusTask
    {
        static bool IsRun = false;
        static int intervalTime = 1000;
        static string strUrl = "";
        static HttpHandle httpHandle = new HttpHandle();
        static BaseHandleLog baseHandleLog = new BaseHandleLog("UploadDeviceStatusTask");
        public static void Start()
        {
            // Locks on the dictionary itself; other code touching DControlStateData must take the
            // same lock.
            lock (DoorDataHandle.DControlStateData)
            {
                DoorDataHandle.DControlStateData.Clear();
            }
            strUrl = (GlobalAPConfig.UploadDeviceStatus.DataModel.URL ?? "").Trim();
            if (GlobalAPConfig.UploadDeviceStatus.DataModel.Enable && strUrl !="")
            {
                LoadControlList();
                if (!IsRun)
                {
                    IsRun = true;
                    Task.Factory.StartNew(task);
                }
            }
            else
            {
                // Ending the loop this way lets a later Start with a valid configuration launch a
                // new one.
                IsRun = false;
            }
        }
        /// <summary>
        /// 加载控制器列表
        /// </summary>
        static void LoadControlList()
        {
            lock (DoorDataHandle.DControlStateData)
            {
                DataTable dataTable = DALHardware.QueryALLUploadDeviceStatusControlDataTable();
                if (dataTable !=null && dataTable.Rows.Count >0)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        MControlStateData m = new MControlStateData();
                        m.Serial = dr["Serial"].ToString();
                        m.ControlName = dr["Name"].ToString();
                        // A repeated Serial overwrites the earlier entry, so each serial appears
                        // once.
                        DoorDataHandle.DControlStateData[m.Serial] = m;
                    }
                }
            }
           
        }
        static void task()
        {
            int nUpdateCount = 1;
            while (IsRun)
            {
                try
                {
                    List<MControlStateData> updateData;
                    nUpdateCount++;
                    // The counter starts at 1 and is incremented before the test, so it first
                    // exceeds 200 on the 200th pass; the full send then resets it to 1.
                    if (nUpdateCount>200)
                    {
                        updateData = DoorDataHandle.DControlStateData.Values.Where(t => t.DoorData.Count > 0).ToList();
                        nUpdateCount = 1;
                    }
                    else
                    {
                        updateData = DoorDataHandle.DControlStateData.Values.Where(t => t.IsUpdate == 1 && t.DoorData.Count > 0).ToList();
                    }
                    if (updateData.Count > 0)
                    {
                       
                        // The payload is encoded before the flags are cleared, so it still carries
                        // the flag values that were read.
                        string sretdata = updateData.Encode();
                        lock (DoorDataHandle.DControlStateData)
                        {
                            // Flags are cleared before the POST, so a failed request is not resent
                            // until the entry changes again or the next full send.
                            updateData.ForEach(t => t.IsUpdate = 0);
                        }
                        httpHandle.HttpJsonQuest(strUrl, sretdata, "POST");
                    }
                }
                catch (Exception ex)
                {
                    baseHandleLog.SetLog(ex.ToString());
                }
                Thread.Sleep(intervalTime);
            }
        }
    }
}
