/*
 * Sets up the PullCmd node by seeding IsStartPull as "1". It then calls LoadData so that DataModel
 * is an MPullCmd built by Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class PullCmdNode : APConfigBase
    {
        public MPullCmd DataModel = new MPullCmd();
        public PullCmdNode()
        {
            NodeName = "PullCmd";
            defaultNodeData["IsStartPull"] = "1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MPullCmd>();
        }

    }
}
