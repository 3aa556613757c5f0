/*
 * Sets up the CustomerInfo node with four text entries, FirstClient, SecondClient, ProjectName and
 * Machine, each empty by default. It then calls LoadData to build DataModel as an MCustomerInfo.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class CustomerInfoNode : APConfigBase
    {
        public MCustomerInfo DataModel = new MCustomerInfo();
        public CustomerInfoNode()
        {
            NodeName = "CustomerInfo";
            defaultNodeData["FirstClient"] = "";
            defaultNodeData["SecondClient"] = "";
            defaultNodeData["ProjectName"] = "";
            defaultNodeData["Machine"] = "";

            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MCustomerInfo>();
        }

    }
}
