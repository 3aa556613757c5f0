/*
 * Binds the "StayTime" node to MStayTime, with times defaulting to "20" when it is missing from
 * the file.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class StayTimeNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MStayTime>();
        }

        public MStayTime DataModel = new MStayTime();

        public StayTimeNode()
        {
            NodeName = "StayTime";

            defaultNodeData["times"] = "20";

            LoadData();
        }
    }
}
