/*
 * Binds the "IsOpenCacheEmpUpdate" node to its model, with IsOpen "1" and intervalTime "30000" as
 * defaults.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class IsOpenCacheEmpUpdateNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MIsOpenCacheEmpUpdate>();
        }

        public MIsOpenCacheEmpUpdate DataModel = new MIsOpenCacheEmpUpdate();

        /// <summary>
        /// Defaults must precede LoadData so the first read can fill them in.
        /// </summary>
        public IsOpenCacheEmpUpdateNode()
        {
            NodeName = "IsOpenCacheEmpUpdate";

            defaultNodeData["IsOpen"] = "1";

            defaultNodeData["intervalTime"] = "30000"; ;

            LoadData();
        }
    }
}
