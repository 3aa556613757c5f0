/*
 * Sets up the View node with Chinese default texts for HomePageText, Publisher and SoftCaption,
 * plus an OEMCode held as a digit string. It then calls LoadData to build DataModel as an MView.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class ViewNode : APConfigBase
    {
        public MView DataModel = new MView();
        public ViewNode()
        {
            NodeName = "View";
            defaultNodeData["HomePageText"] = "欢迎使用WEB门禁系统";
            defaultNodeData["OEMCode"] = "23456";
            defaultNodeData["Publisher"] = "WEB门禁系统提供商";
            defaultNodeData["SoftCaption"] = "WEB门禁系统";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MView>();
        }
    }
}
