/*
 * Sets up the CloseOutTime node, whose only default is times = "5". Once that default is set,
 * DataModel is filled with an MCloseOutTime built by Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CloseOutTimeNode : APConfigBase
    {
        public MCloseOutTime DataModel = new MCloseOutTime();
        public CloseOutTimeNode()
        {
            NodeName = "CloseOutTime";
            defaultNodeData["times"] = "5";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCloseOutTime>();
        }

    }
}
