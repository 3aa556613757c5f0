/*
 * Binds the "BaseController" node to MBaseController. Defaults set IsAutoDownload,
 * IsLinkageAllFireAlarm and LinkageFireAlarmType to "1" and IsLinkageFireAlarm to "0".
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class BaseControllerNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MBaseController>();
        }

        public MBaseController DataModel = new MBaseController();

        /// <summary>
        /// Defaults must be set before LoadData so the first read can fill them in.
        /// </summary>
        public BaseControllerNode()
        {
            NodeName = "BaseController";

            defaultNodeData["IsAutoDownload"] = "1";
            defaultNodeData["IsLinkageFireAlarm"] = "0";
            defaultNodeData["IsLinkageAllFireAlarm"] = "1";
            defaultNodeData["LinkageFireAlarmType"] = "1";

            LoadData();
        }


    }
}
