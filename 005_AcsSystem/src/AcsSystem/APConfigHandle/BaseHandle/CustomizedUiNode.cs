/*
 * Binds the "CustomizedUi" node to MCustomizedUi, with Index defaulting to "0". The model holds
 * Index as an int.
 */
using AcsSystem.APConfigHandle.ConfigModel;
using System;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CustomizedUiNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCustomizedUi>();
        }

        public MCustomizedUi DataModel = new MCustomizedUi();

        public CustomizedUiNode()
        {
            NodeName = "CustomizedUi";

            defaultNodeData["Index"] = "0";

            LoadData();
        }

    }
}
