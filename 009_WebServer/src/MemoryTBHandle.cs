/*
 * Holds one static instance of each in-memory table cache and loads them together. The static
 * constructor calls Load once before the class is first used. Load is public and can be called
 * again later to reload the same instances. Each cache in the array loads inside its own try, so a
 * failure is written to CacheLog and the remaining caches still load. TAcsData loads separately
 * after all of them.
 */
using System;
using WebServer.MemoryTable;

namespace WebServer
{
    /// <summary>
    /// 内存表登记处：每种缓存一个实例，第一次使用时全部加载
    /// </summary>
    public static class MemoryTBHandle
    {
        /// <summary>人员视图 VEmployee</summary>
        public static readonly MemoryVEmployee VEmployee = new MemoryVEmployee();
        /// <summary>门视图 VDoor</summary>
        public static readonly MemoryVDoor VDoor = new MemoryVDoor();
        /// <summary>控制器</summary>
        public static readonly MemoryControl vControl = new MemoryControl();
        /// <summary>门禁权限处理</summary>
        public static readonly MemoryAcsHandle AcsHandle = new MemoryAcsHandle();
        /// <summary>事件类型 TEventType</summary>
        public static readonly MemoryEventType EventType = new MemoryEventType();
        /// <summary>人员策略</summary>
        public static readonly MemoryEmpStrategy EmpStrategy = new MemoryEmpStrategy();
        /// <summary>门时段</summary>
        public static readonly MemoryTDoorTime TDoorTime = new MemoryTDoorTime();
        /// <summary>采集器</summary>
        public static readonly MemoryTCollectControl CollectControl = new MemoryTCollectControl();
        /// <summary>用户地图权限 TMapAcs</summary>
        public static readonly MemoryMapAcs mapAcsCache = new MemoryMapAcs();
        /// <summary>LED 标签</summary>
        public static readonly MemoryLedConfigLabel LedConfigLabel = new MemoryLedConfigLabel();
        /// <summary>权限组明细</summary>
        public static readonly MemoryTAccessItems AccessItems = new MemoryTAccessItems();
        /// <summary>职务</summary>
        public static readonly MemoryTJob tJob = new MemoryTJob();
        /// <summary>部门</summary>
        public static readonly MemoryTDeptA tDeptA = new MemoryTDeptA();
        /// <summary>指纹</summary>
        public static readonly MemoryTFingerprint Fingerprint = new MemoryTFingerprint();
        /// <summary>门禁时段数据</summary>
        public static readonly MemoryTAcsData TAcsData = new MemoryTAcsData();
        /// <summary>权限组</summary>
        public static readonly MemoryTACCESS TACCESS = new MemoryTACCESS();
        /// <summary>全部控制器</summary>
        public static readonly MemoryAllControl allControl = new MemoryAllControl();
        /// <summary>待下发人员的控制器</summary>
        public static readonly MemoryVPullEmpControl VPullEmpControl = new MemoryVPullEmpControl();
        /// <summary>控制器连接过滤</summary>
        public static readonly MemoryFilterControllerConnect FilterControllerConnect = new MemoryFilterControllerConnect();
        /// <summary>权限组的门和时段</summary>
        public static readonly MemoryAccessDoorAndTime DoorAndTime = new MemoryAccessDoorAndTime();
        /// <summary>接口 AK/SK（构造时自行加载）</summary>
        public static readonly MemoryAKSK AKSK = new MemoryAKSK();
        /// <summary>人员权限</summary>
        public static readonly MemoryTEmpAccess TEmpAccess = new MemoryTEmpAccess();
        /// <summary>微信小程序用户</summary>
        public static readonly MemoryWXAppletUser WXAppletUser = new MemoryWXAppletUser();

        /// <summary>
        /// The field initializers above run first, so every instance exists when Load runs. Reading
        /// any cache field therefore triggers a full load, and an exception that escapes here
        /// surfaces as a TypeInitializationException.
        /// </summary>
        static MemoryTBHandle()
        {
            Load();
        }

        /// <summary>
        /// 加载全部缓存（各自在后台读取一次）
        /// </summary>
        public static void Load()
        {
            // AKSK is not in this array, and TAcsData is handled after the loop.
            MemoryTask[] tasks = { VEmployee, VDoor, vControl, AcsHandle, EventType, EmpStrategy, TDoorTime, CollectControl,
                mapAcsCache, LedConfigLabel, AccessItems, tJob, tDeptA, Fingerprint, TACCESS, allControl, VPullEmpControl,
                FilterControllerConnect, DoorAndTime, TEmpAccess, WXAppletUser };
            // The caches load one after another on this thread, in array order.
            foreach (MemoryTask task in tasks)
            {
                try
                {
                    // Called through the MemoryTask type. Whether a cache's data is fully read
                    // when this call returns depends on that cache's Load.
                    task.Load();
                }
                catch (Exception ex)
                {
                    CacheLog.SetLog("MemoryTBHandle.Load:" + ex.ToString());
                }
            }
            // Runs last and outside any try, so an exception from it leaves Load instead of being
            // written to CacheLog.
            TAcsData.Load();
        }
    }
}
