/*
 * Binds the "UploadDeviceStatus" node to MUploadDeviceStatus, with Enable defaulting to the text
 * "false" and URL to empty.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class UploadDeviceStatusNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUploadDeviceStatus>();
        }

        public MUploadDeviceStatus DataModel = new MUploadDeviceStatus();

        public UploadDeviceStatusNode()
        {
            NodeName = "UploadDeviceStatus";

            defaultNodeData["Enable"] = "false";
            defaultNodeData["URL"] = "";

            LoadData();
        }
    }
}
