/*
 * Sets up the Wv node with VoiceOpen defaulting to "1", then builds its MWv model through LoadData
 * as the constructor's final step.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class WvNode : APConfigBase
    {
        public MWv DataModel = new MWv();
        public WvNode()
        {
            NodeName = "Wv";
            defaultNodeData["VoiceOpen"] = "1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MWv>();
        }
    }
}
