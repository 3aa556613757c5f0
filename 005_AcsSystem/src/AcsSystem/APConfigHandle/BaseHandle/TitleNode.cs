/*
 * Binds the "Title" node to MTitle, supplying default title texts for the login, chart and home
 * pages when the stored node lacks them.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class TitleNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MTitle>();
        }


        public MTitle DataModel = new MTitle();

        public TitleNode()
        {
            NodeName = "Title";
            defaultNodeData["LonginTitle"] = "web系统登录";
            defaultNodeData["ChartTitle"] = "ACS系统实时数据监控中心";
            defaultNodeData["HomeTitle"] = "WEB门禁系统";
            LoadData();
        }

    }
}
