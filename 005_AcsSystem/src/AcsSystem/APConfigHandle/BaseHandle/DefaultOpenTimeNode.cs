/*
 * Binds the "DefaultOpenTime" node to MDefaultOpenTime. Gate and Http default to "1", and Door1,
 * Door2, Door4 and Lift default to "5".
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class DefaultOpenTimeNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MDefaultOpenTime>();
        }

        public MDefaultOpenTime DataModel = new MDefaultOpenTime();

        /// <summary>
        /// On the first read, each missing key is filled from these values and saved.
        /// </summary>
        public DefaultOpenTimeNode()
        {
            NodeName = "DefaultOpenTime";

            defaultNodeData["Gate"] = "1";
            defaultNodeData["Door1"] = "5";
            defaultNodeData["Door2"] = "5";
            defaultNodeData["Door4"] = "5";
            defaultNodeData["Http"] = "1";
            defaultNodeData["Lift"] = "5";

            LoadData();
        }

    }
}
