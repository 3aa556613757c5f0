/*
 * Sets up the Upload node with uploading off by default (IsUpload "0"). UploadTime "300000" and
 * MaxUploadCount "100" are seeded as strings before LoadData builds the MUpload model.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class UploadNode : APConfigBase
    {
        public MUpload DataModel = new MUpload();
        public UploadNode()
        {
            NodeName = "Upload";
            defaultNodeData["UploadTime"] = "300000";
            defaultNodeData["IsUpload"] = "0";
            defaultNodeData["MaxUploadCount"] = "100";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUpload>();
        }

    }
}
