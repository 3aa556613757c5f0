/*
 * Binds the "Login" node to MLogin, with MultiportLogin "1", PasswordPolicy "0" and IsDog "0" as
 * defaults, filled in on the first read.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class LoginNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<ConfigModel.MLogin>();
        }

        public ConfigModel.MLogin DataModel = new ConfigModel.MLogin();

        public LoginNode()
        {
            NodeName = "Login";

            defaultNodeData["MultiportLogin"] = "1";
            defaultNodeData["PasswordPolicy"] = "0"; ;
            defaultNodeData["IsDog"] = "0";

            LoadData();
        }        
    }
}
