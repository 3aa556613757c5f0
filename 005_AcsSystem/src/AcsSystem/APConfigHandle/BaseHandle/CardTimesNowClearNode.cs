/*
 * Binds the "CardTimesNowClear" node to MCardTimesNowClear, with IsOpen, Hours and Minutes
 * defaulting to 0.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CardTimesNowClearNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCardTimesNowClear>();
        }

        public MCardTimesNowClear DataModel = new MCardTimesNowClear();

        public CardTimesNowClearNode()
        {
            NodeName = "CardTimesNowClear";

            // These defaults are int values rather than the strings most nodes use.
            defaultNodeData["IsOpen"] = 0;
            defaultNodeData["Hours"] = 0;
            defaultNodeData["Minutes"] = 0;

            LoadData();
        }


    }
}
