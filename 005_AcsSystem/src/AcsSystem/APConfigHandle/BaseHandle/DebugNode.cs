/*
 * Sets up the Debug node with level defaulting to "0", and builds its MDebug model through
 * Hashtable2Object as the constructor's last step.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class DebugNode : APConfigBase
    {
        public MDebug DataModel = new MDebug();
        public DebugNode()
        {
            NodeName = "Debug";
            defaultNodeData["level"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MDebug>();
        }

    }
}
