/*
 * Binds the "LimitWebUserTime" node to MLimitWebUserTime, with isLimit defaulting to "0" when the
 * stored node lacks it.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class LimitWebUserTime : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MLimitWebUserTime>();
        }

        public MLimitWebUserTime DataModel = new MLimitWebUserTime();

        public LimitWebUserTime()
        {
            NodeName = "LimitWebUserTime";

            defaultNodeData["isLimit"] = "0";

            LoadData();
        }
    }
}
