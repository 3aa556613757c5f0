/*
 * Binds the "VedioSnap" node to MVedioSnap, with SnapNameNo defaulting to "0" when it is missing.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class VedioSnapNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MVedioSnap>();
        }
        public MVedioSnap DataModel = new MVedioSnap();

        public VedioSnapNode()
        {
            NodeName = "VedioSnap";

            defaultNodeData["SnapNameNo"] = "0"; ;

            LoadData();
        }

        

    }
}
