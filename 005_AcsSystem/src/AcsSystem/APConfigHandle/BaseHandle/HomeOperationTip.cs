/*
 * Binds the "HomeOperationTip" node to MHomeOperationTip, with isHide defaulting to "0"; if
 * missing, it is added and saved on the first read.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class HomeOperationTip : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MHomeOperationTip>();
        }

        public MHomeOperationTip DataModel = new MHomeOperationTip();

        public HomeOperationTip()
        {
            NodeName = "HomeOperationTip";

            defaultNodeData["isHide"] = "0";

            LoadData();
        }

    }
}
