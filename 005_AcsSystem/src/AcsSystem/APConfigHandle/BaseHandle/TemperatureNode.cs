/*
 * Binds the "Temperature" node to MTemperature, with AlarmTime defaulting to "2" and
 * OutliersTemperature to the text "37.3" when they are absent.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class TemperatureNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MTemperature>();
        }
        public MTemperature DataModel = new MTemperature();

        public TemperatureNode()
        {
            NodeName = "Temperature";
            defaultNodeData["AlarmTime"] = "2";
            defaultNodeData["OutliersTemperature"] = "37.3";
            LoadData();
        }

    }
}
