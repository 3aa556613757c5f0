/*
 * Binds the "BaiduAi" node to MBaiduAi, with the feature off and empty credentials by default.
 */
using System;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class BaiduAiNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<ConfigModel.MBaiduAi>();
        }

        public ConfigModel.MBaiduAi DataModel = new ConfigModel.MBaiduAi();

        public BaiduAiNode()
        {
            NodeName = "BaiduAi";

            defaultNodeData["IsOpen"] = "0";
            defaultNodeData["APIKEY"] = "";
            defaultNodeData["SECRETKEY"] = "";
            defaultNodeData["AccessToken"] = "";
            // The default expiry is the construction time in yyyy-MM-dd HH:mm:ss form, and it is
            // saved only when the key is missing.
            defaultNodeData["AccessTokenEndTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            LoadData();
        }
    }
}
