/*
 * Binds the "UIMessage" node to MUIMessage, whose properties are all int.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class UIMessageNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUIMessage>();
        }

        public MUIMessage DataModel = new MUIMessage();

        public UIMessageNode()
        {
            NodeName = "UIMessage";

            // AlarmMessage1 to AlarmMessage5 default to the int 0, while IsVoice "1",
            // ContinuedTime "3600" and ThirdAlarm "0" are strings.
            defaultNodeData["AlarmMessage1"] = 0;
            defaultNodeData["AlarmMessage2"] = 0;
            defaultNodeData["AlarmMessage3"] = 0;
            defaultNodeData["AlarmMessage4"] = 0;
            defaultNodeData["AlarmMessage5"] = 0;
            defaultNodeData["IsVoice"] = "1";
            defaultNodeData["ContinuedTime"] = "3600";
            defaultNodeData["ThirdAlarm"] = "0";

            LoadData();
        }


    }
}
