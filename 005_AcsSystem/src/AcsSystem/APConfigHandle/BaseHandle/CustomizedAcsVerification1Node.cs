/*
 * Binds the "CustomizedAcsVerification1" node to its model, with Open "0", Overtime "600" and
 * IsControl "1" as defaults.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CustomizedAcsVerification1Node : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCustomizedAcsVerification1>();
        }

        /// <summary>
        /// LoadData replaces this in the constructor and again after each successful SetData.
        /// </summary>
        public MCustomizedAcsVerification1 DataModel = new MCustomizedAcsVerification1();

        public CustomizedAcsVerification1Node()
        {
            NodeName = "CustomizedAcsVerification1";

            defaultNodeData["Open"] = "0";
            defaultNodeData["Overtime"] = "600";
            defaultNodeData["IsControl"] = "1";

            LoadData();
        }


    }
}
