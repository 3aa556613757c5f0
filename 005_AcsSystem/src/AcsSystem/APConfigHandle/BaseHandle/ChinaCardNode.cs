/*
 * Sets up the ChinaCard node. The constructor seeds ten defaults, all as strings, and then
 * LoadData builds DataModel as an MChinaCard through Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class ChinaCardNode : APConfigBase
    {
        public MChinaCard DataModel = new MChinaCard();
        public ChinaCardNode()
        {
            NodeName = "ChinaCard";
            // Boolean flags such as this one are stored as the text "true" or "false", not as bool
            // values.
            defaultNodeData["UseCardTimes"] = "true";
            defaultNodeData["ChinaCardModel"] = "0";
            defaultNodeData["QRCode2Exist"] = "false";
            defaultNodeData["ChinaCardExist"] = "false";
            defaultNodeData["ChinaCollect"] = "";
            defaultNodeData["AutoAddChinaCard"] = "true";
            defaultNodeData["ChinaCard2Exist"] = "false";
            defaultNodeData["ChinaTimesInOut"] = "1";
            defaultNodeData["ChinaTimesReset"] = "0";
            defaultNodeData["ChinaTimesDefault"] = "9999999";

            // Called only after all ten defaults are assigned, so the model is built once every
            // key has been seeded.
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MChinaCard>();
        }

    }
}
