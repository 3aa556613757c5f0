/*
 * Binds the "LKFaceConfig" node to MLKFaceConfig, with times "3" and isOpen "0"; if missing, they
 * are added and saved on the first read.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class LKFaceConfigNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MLKFaceConfig>();
        }

        public MLKFaceConfig DataModel = new MLKFaceConfig();

        public LKFaceConfigNode()
        {
            NodeName = "LKFaceConfig";

            defaultNodeData["times"] = "3";
            defaultNodeData["isOpen"] = "0";

            LoadData();
        }


    }
}
