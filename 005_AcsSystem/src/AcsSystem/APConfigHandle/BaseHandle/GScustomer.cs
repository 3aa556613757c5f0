/*
 * Binds the "GScustomer" node to MGScontrolUpload, with isOpen defaulting to "0". LoadData is
 * declared after the constructor but is already the override when the constructor calls it.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class GScustomer : APConfigBase
    {

        public ConfigModel.MGScontrolUpload DataModel = new ConfigModel.MGScontrolUpload();
        public GScustomer()
        {
            NodeName = "GScustomer";
          
            defaultNodeData["isOpen"] = "0";
         
            LoadData();
        }

        protected override void LoadData()
        {
            DataModel = Hashtable2Object<ConfigModel.MGScontrolUpload>();
        }

    }
}
