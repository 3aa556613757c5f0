/*
 * Binds the "EmpIdentityDataHandle" node to its model, with IsOpen "0" and a fixed default
 * AES128KEY. Unlike the TcpAes node, this key is stored as plain text.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class EmpIdentityDataHandleNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MEmpIdentityDataHandle>();
        }

        public MEmpIdentityDataHandle DataModel = new MEmpIdentityDataHandle();

        public EmpIdentityDataHandleNode()
        {
            NodeName = "EmpIdentityDataHandle";

            defaultNodeData["IsOpen"] = "0";
            defaultNodeData["AES128KEY"] = "abcdefgh20161234";

            LoadData();
        }
    }
}
