/*
 * Binds the single-key "CardNoFormat" node to MCardNoFormat, with CardNoFormat defaulting to the
 * text "0".
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CardNoFormatNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCardNoFormat>();
        }

        public MCardNoFormat DataModel = new MCardNoFormat();

        public CardNoFormatNode()
        {
            NodeName = "CardNoFormat";

            defaultNodeData["CardNoFormat"] = "0";

            LoadData();
        }

    }
}
