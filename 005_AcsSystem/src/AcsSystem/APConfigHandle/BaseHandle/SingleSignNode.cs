/*
 * Binds the "SingleSign" node to MSingleSign, with IsOpen "0" by default.
 */
using System;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class SingleSignNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MSingleSign>();
        }

        public MSingleSign DataModel = new MSingleSign();

        public SingleSignNode()
        {
            NodeName = "SingleSign";

            // The default key is a fixed prefix plus today's date in yyyyMMdd form; once saved,
            // later runs keep the stored key.
            defaultNodeData["SingleSignKey"] = "abcdefgh"+DateTime.Now.ToString("yyyyMMdd") ;
            defaultNodeData["IsOpen"] = "0";

            LoadData();
        }
    }
}
