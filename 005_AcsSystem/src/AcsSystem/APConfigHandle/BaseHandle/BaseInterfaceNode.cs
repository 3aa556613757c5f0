/*
 * Binds the "BaseInterface" node to MBaseInterface, with IsOpen "1", IsOpenAES "0" and an empty
 * AESKey as defaults. This node stores AESKey as given, because it has no encrypt hook.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class BaseInterfaceNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MBaseInterface>();
        }

        public MBaseInterface DataModel = new MBaseInterface();

        public BaseInterfaceNode()
        {
            NodeName = "BaseInterface";

            defaultNodeData["IsOpenAES"] = "0";
            defaultNodeData["AESKey"] = "";
            defaultNodeData["IsOpen"] = "1";

            LoadData();
        }
    }
}
