/*
 * Binds the "HttpCardCustomized" node to MHttpCardCustomized, with ObjName defaulting to an empty
 * string when it is absent from the file.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class HttpCardCustomizedNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MHttpCardCustomized>();
        }

        public MHttpCardCustomized DataModel = new MHttpCardCustomized();

        public HttpCardCustomizedNode()
        {
            NodeName = "HttpCardCustomized";

            defaultNodeData["ObjName"] = "";
            
            LoadData();
        }
    }
}
