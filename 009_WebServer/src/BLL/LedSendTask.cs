/*
 * Keeps one LEDHandle per enabled LED config row and pushes map label data to each of them once a
 * second. BindDevice rebuilds the set and starts the send loop on its first call. SendLoop asks
 * MapDataHandle for each device's labels, using the config ID as the GroupID, converts them with
 * ToSendData and queues them on that handle. BindDevice, ReloadLabel and SendLoop all lock
 * Devices, so a rebind or cache clear and a send pass never overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using TALSATOR;
using WebServer;
using WebServer.ExternalData;
using WebServer.ExternalData.Model;

namespace BLL
{
    /// <summary>
    /// LED屏发送任务：每个启用的LED配置一个 TALSATOR.LEDHandle，
    /// 每秒把 MapDataHandle 为该LED算好的地图标签数据（MapDataToLedTask 产生）交给它发送
    /// </summary>
    public static class LedSendTask
    {
        /// <summary>
        /// Keyed by the config row ID. The same key selects the map data group in SendLoop.
        /// </summary>
        static readonly Dictionary<string, LEDHandle> Devices = new Dictionary<string, LEDHandle>();
        /// <summary>
        /// Stays true after the first BindDevice, so later rebinds reuse the loop that is already
        /// running.
        /// </summary>
        static bool IsStart = false;

        /// <summary>
        /// 按 LedConfig 表重新绑定LED设备，并启动发送线程
        /// </summary>
        public static void BindDevice()
        {
            try
            {
                // The config is queried before the lock is taken, so the database read does not
                // hold up the send loop.
                DataTable dt = new DALLedConfig().QueryAllLedConfig();
                lock (Devices)
                {
                    // Old handles are stopped before they are dropped, so their send tasks do not
                    // keep running beside the new ones.
                    foreach (LEDHandle h in Devices.Values)
                        h.StopSendTask();
                    Devices.Clear();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Rows with Enable other than 1, or without an IP, are skipped. If two
                        // rows share an ID, the later row's handle replaces the earlier one.
                        if (APExternal.ToInt(dr["Enable"], 0) != 1 || APExternal.ToString(dr["IP"], "") == "")
                            continue;
                        Devices[APExternal.ToString(dr["ID"], "")] = new LEDHandle(APExternal.ToString(dr["IP"], ""),
                            APExternal.ToInt(dr["Port"], 0), APExternal.ToInt(dr["Type"], 0));
                    }
                }
                if (!IsStart)
                {
                    IsStart = true;
                    // LongRunning, because the loop keeps running while IsStart is true and sleeps
                    // between passes.
                    Task.Factory.StartNew(SendLoop, TaskCreationOptions.LongRunning);
                }
            }
            catch (Exception ex)
            {
                WebServer.LedLog.SetLog("BindDevice:" + ex.ToString());
            }
        }

        /// <summary>
        /// 标签配置改变后清空各屏的发送缓存，下次全部重发
        /// </summary>
        public static void ReloadLabel()
        {
            // Cleanup runs under the same lock as SendLoop, so it never interleaves with a
            // queueing pass.
            lock (Devices)
            {
                foreach (LEDHandle h in Devices.Values)
                    h.Cleanup();
            }
        }

        /// <summary>
        /// 用配置的IP/端口/型号向屏发送一条测试文字（配置名称）
        /// </summary>
        public static bool TestSend(MLedConfig m)
        {
            try
            {
                // This handle is separate from Devices and is stopped right after the send. A
                // missing size defaults to 500x500, and a missing name to "LED TEST".
                LEDHandle h = new LEDHandle(m.IP, m.Port, m.Type);
                h.TestSend(new MSendData { id = "test", strValue = string.IsNullOrEmpty(m.Name) ? "LED TEST" : m.Name, LaName = "test",
                    width = m.Width > 0 ? m.Width : 500, height = m.Height > 0 ? m.Height : 500 });
                h.StopSendTask();
                return true;
            }
            catch (Exception ex)
            {
                WebServer.LedLog.SetLog("TestSend:" + ex.ToString());
                return false;
            }
        }

        static void SendLoop()
        {
            while (IsStart)
            {
                try
                {
                    lock (Devices)
                    {
                        foreach (KeyValuePair<string, LEDHandle> d in Devices)
                        {
                            List<MapObj> data = MapDataHandle.GetMapData(new Hashtable { { "GroupID", d.Key } }) as List<MapObj>;
                            // An empty or non-list result queues nothing for that device in this
                            // pass.
                            if (data != null && data.Count > 0)
                                d.Value.AddTaskList(ToSendData(data));
                        }
                    }
                }
                catch (Exception ex)
                {
                    WebServer.LedLog.SetLog("SendLoop:" + ex.ToString());
                }
                // Sleeping after every pass, including a failed one, sets the one-second rate and
                // keeps a repeating error from spinning the loop.
                Thread.Sleep(1000);
            }
        }

        static List<MSendData> ToSendData(List<MapObj> data)
        {
            List<MSendData> list = new List<MSendData>();
            // index records each label's position in the map data. MapType 4 keeps SendType 4 and
            // every other type becomes 1, and an unparsable FontSize becomes 12.
            for (int i = 0; i < data.Count; i++)
            {
                MapObj o = data[i];
                list.Add(new MSendData
                {
                    id = o.name, index = i, left = o.left, top = o.top, width = o.width, height = o.height,
                    SendType = o.MapType == 4 ? 4 : 1, inType = o.ShowMode, strValue = o.value ?? "",
                    fontsize = APExternal.ToInt(o.FontSize, 12), TimeFormat = o.TimeFormat ?? "", LaName = o.LabelName ?? ""
                });
            }
            return list;
        }
    }
}
