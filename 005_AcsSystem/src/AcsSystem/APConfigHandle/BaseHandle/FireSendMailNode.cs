/*
 * Binds the "FireSendMail" node to MFireSendMail. By default IsOpen is "0", and the three email
 * addresses and SaveAddress are empty.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class FireSendMailNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MFireSendMail>();
        }
        /// <summary>
        /// LoadData rebuilds this from the file after every successful SetData.
        /// </summary>
        public MFireSendMail DataModel = new MFireSendMail();
        public FireSendMailNode()
        {
            NodeName = "FireSendMail";
            defaultNodeData["IsOpen"] = "0";
            defaultNodeData["EmailAddress"] = "";
            defaultNodeData["EmailAddress2"] = "";
            defaultNodeData["EmailAddress3"] = "";
            defaultNodeData["SaveAddress"] = "";
            LoadData();
        }
        
    }
}
