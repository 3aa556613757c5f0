/*
 * Sets up the CardEventAccess node with Open defaulting to "0", then calls LoadData, which
 * replaces the initial MCardEventAccess with one built by Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CardEventAccessNode : APConfigBase
    {
        public MCardEventAccess DataModel = new MCardEventAccess();
        public CardEventAccessNode()
        {
            NodeName = "CardEventAccess";
            defaultNodeData["Open"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCardEventAccess>();
        }

    }
}
