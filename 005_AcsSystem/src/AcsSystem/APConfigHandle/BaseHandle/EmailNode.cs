/*
 * Binds the "Email" node to MEmail. The defaults are an empty sender address and password, port
 * "25", type "1" and a preset host name, and only missing keys take them.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class EmailNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MEmail>();
        }

        public MEmail DataModel = new MEmail();

        public EmailNode()
        {
            NodeName = "Email";

            defaultNodeData["FromEmailPassword"] = "";
            defaultNodeData["EmailPort"] = "25";
            defaultNodeData["EmailHostName"] = "smtp.qq.com";
            defaultNodeData["FromEmailAddress"] = "";
            defaultNodeData["EmailType"] = "1";

            LoadData();
        }

    }
}
