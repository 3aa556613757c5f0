/*
 * Binds the "WebSocket" node to MWebSocket, with DeviceStatePushPort "8012" and EventPushPort
 * "8013" as defaults.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class WebSocketNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MWebSocket>();
        }
        public MWebSocket DataModel = new MWebSocket();

        /// <summary>
        /// The ports are filled in only when they are absent.
        /// </summary>
        public WebSocketNode()
        {
            NodeName = "WebSocket";

            defaultNodeData["DeviceStatePushPort"] = "8012";
            defaultNodeData["EventPushPort"] = "8013";

            LoadData();
        }


    }
}
