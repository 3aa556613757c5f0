/*
 * Binds the "NotShowBadEvent" node to MNotShowBadEvent, with isOpen defaulting to "0" when the
 * stored node lacks it.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class NotShowBadEventNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MNotShowBadEvent>();
        }

        public MNotShowBadEvent DataModel = new MNotShowBadEvent();

        public NotShowBadEventNode()
        {
            NodeName = "NotShowBadEvent";

            defaultNodeData["isOpen"] = "0";
            LoadData();
        }

    }
}
