/*
 * Sets up the VisitorConfig node with Cardnum "2" and minute "360" as defaults, then builds an
 * MVisitorConfig through LoadData. The same values are seeded separately by other nodes.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class VisitorConfigNode : APConfigBase
    {
        public MVisitorConfig DataModel = new MVisitorConfig();
        public VisitorConfigNode()
        {
            NodeName = "VisitorConfig";
            defaultNodeData["Cardnum"] = "2";
            defaultNodeData["minute"] = "360";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MVisitorConfig>();
        }
    }
}
