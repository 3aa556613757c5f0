/*
 * Binds the "EmpInfoHide" node to MEmpInfoHide, with CardNo, QRCode and PersonCode defaulting to
 * the int 0.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class EmpInfoHideNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MEmpInfoHide>();
        }

        public MEmpInfoHide DataModel = new MEmpInfoHide();

        /// <summary>
        /// Defaults are set before LoadData so the first read can add them.
        /// </summary>
        public EmpInfoHideNode()
        {
            NodeName = "EmpInfoHide";
            defaultNodeData["CardNo"] = 0;
            defaultNodeData["QRCode"] = 0;
            defaultNodeData["PersonCode"] = 0;
            LoadData();
        }


    }
}
