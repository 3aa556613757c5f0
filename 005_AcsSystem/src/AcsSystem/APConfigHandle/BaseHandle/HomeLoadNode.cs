/*
 * Binds the "HomeLoad" node to MHomeLoad, with isChange "1", IsSmartExit "0", SmartExitTime "300"
 * and IsGESD "0" as defaults.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class HomeLoadNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MHomeLoad>();
        }

        public MHomeLoad DataModel = new MHomeLoad();

        /// <summary>
        /// Defaults come before LoadData so that missing keys are saved on the first read.
        /// </summary>
        public HomeLoadNode()
        {
            NodeName = "HomeLoad";

            defaultNodeData["isChange"] = "1";
            defaultNodeData["IsSmartExit"] = "0";
            defaultNodeData["SmartExitTime"] = "300";
            defaultNodeData["IsGESD"] = "0";

            LoadData();
        }
    }
}
