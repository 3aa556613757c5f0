/*
 * Sets up the CustomizingEmpUpdate node with CustomizingType defaulting to "0". The constructor's
 * final LoadData call swaps the initial MCustomizingEmpUpdate for one produced by
 * Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CustomizingEmpUpdateNode : APConfigBase
    {
        public MCustomizingEmpUpdate DataModel = new MCustomizingEmpUpdate();
        public CustomizingEmpUpdateNode()
        {
            NodeName = "CustomizingEmpUpdate";
            defaultNodeData["CustomizingType"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCustomizingEmpUpdate>();
        }

    }
}
