/*
 * Holds one TAcsData instance and a dictionary of RDoorTZData objects keyed by string, with no
 * database access of its own. Load replaces both with new empty instances. ClearCache only
 * delegates to the TAcsData and leaves the dictionary as it is.
 */
using System.Collections.Generic;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 系统报表缓存
    /// </summary>
    public class MemoryTAcsData
        {
        private TAcsData AcsData = new TAcsData();

        private Dictionary<string, RDoorTZData> list = new Dictionary<string, RDoorTZData>();
        /// <summary>
        /// 加载
        /// </summary>
        public void Load()
            {
            AcsData = new TAcsData();
            list = new Dictionary<string, RDoorTZData>();
            }

        public void ClearCache()
            {
            AcsData.ClearCache();
            }
        /// <summary>
        /// 获取数据
        /// </summary>
        public TAcsData GetAcsData()
            {
            return AcsData;
            }

        public RDoorTZData GetRDoorTZData(string key)
            {
            // Returns null for a missing key. SetRDoorTZData overwrites any existing entry.
            if (list.ContainsKey(key))
                return list[key];
            else return null;
            }
        public void SetRDoorTZData(string key, RDoorTZData rtz)
            {
            list[key] = rtz;
            }
        }
    }
