/*
 * Holds the ACSBaseConfig settings node. The constructor names the node and seeds its defaults,
 * then calls LoadData so that DataModel is rebuilt as an MACSBaseConfig.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class ACSBaseConfigNode : APConfigBase
    {
        public MACSBaseConfig DataModel = new MACSBaseConfig();
        public ACSBaseConfigNode()
        {
            NodeName = "ACSBaseConfig";
            // HistoryIgnoreTime is seeded as a string, while the two switches below are seeded as
            // ints.
            defaultNodeData["HistoryIgnoreTime"] = "0";
            defaultNodeData["IsEnableEmpCache"] = 1;//默认开启人员缓存功能
            defaultNodeData["IsEnableKQAcs"] = 0;//默认关闭  考勤走门禁
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MACSBaseConfig>();
        }

    }
}
