/*
 * Binds the "AutomaticKQCalculation" node to MAutomaticKQCalculation. If the stored node lacks
 * isOpen "0" or an empty times, the first read adds and saves them.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class AutomaticKQCalculationNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MAutomaticKQCalculation>();
        }

        public MAutomaticKQCalculation DataModel = new MAutomaticKQCalculation();

        public AutomaticKQCalculationNode()
        {
            NodeName = "AutomaticKQCalculation";

            defaultNodeData["isOpen"] = "0";
            defaultNodeData["times"] = "";

            LoadData();
        }
    }
}
