/*
 * Binds the "Log" node to MLog, with IsStartLog defaulting to "0" when it is missing.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class LogNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MLog>();
        }
        public MLog DataModel = new MLog();

        public LogNode()
        {
            NodeName = "Log";
            defaultNodeData["IsStartLog"] = "0";
            LoadData();
        }

    }
}
