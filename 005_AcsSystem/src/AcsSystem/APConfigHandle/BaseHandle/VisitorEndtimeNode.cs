/*
 * Sets up the VisitorEndtime node, whose only default is minute = "360". LoadData is called last,
 * so DataModel is replaced by an MVisitorEndtime from Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class VisitorEndtimeNode : APConfigBase
    {
        public MVisitorEndtime DataModel = new MVisitorEndtime();
        public VisitorEndtimeNode()
        {
            NodeName = "VisitorEndtime";
            defaultNodeData["minute"] = "360";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MVisitorEndtime>();
        }
    }
}
