/*
 * Sets up the UpdateCountLabel node, whose only default, time, is a fixed timestamp string in
 * yyyy-MM-dd HH:mm:ss form. LoadData then builds the MUpdateCountLabel model.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class UpdateCountLabelNode : APConfigBase
    {
        public MUpdateCountLabel DataModel = new MUpdateCountLabel();
        public UpdateCountLabelNode()
        {
            NodeName = "UpdateCountLabel";
            defaultNodeData["time"] = "2021-05-12 12:05:12";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUpdateCountLabel>();
        }

    }
}
