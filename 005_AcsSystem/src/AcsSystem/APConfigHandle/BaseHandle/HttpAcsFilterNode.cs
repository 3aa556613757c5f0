/*
 * Sets up the HttpAcsFilter node, whose single entry is ClassName. It then calls LoadData so that
 * DataModel becomes an MHttpAcsFilter returned by Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class HttpAcsFilterNode : APConfigBase
    {
        public MHttpAcsFilter DataModel = new MHttpAcsFilter();
        public HttpAcsFilterNode()
        {
            NodeName = "HttpAcsFilter";
            defaultNodeData["ClassName"] ="";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MHttpAcsFilter>();
        }

    }
}
