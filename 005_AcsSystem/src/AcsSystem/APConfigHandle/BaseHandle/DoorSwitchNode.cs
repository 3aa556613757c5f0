/*
 * Binds the "DoorSwitch" node to MDoorSwitch, with OnOff defaulting to "1"; if absent, it is
 * filled in and saved on the first read.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class DoorSwitchNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MDoorSwitch>();
        }

        public MDoorSwitch DataModel = new MDoorSwitch();

        public DoorSwitchNode()
        {
            NodeName = "DoorSwitch";

            defaultNodeData["OnOff"] = "1";

            LoadData();
        }


    }
}
