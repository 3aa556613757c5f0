/*
 * Binds the "Fingerprint" node to MFingerprint, with FingerprintIdType defaulting to the text
 * "EmployeeID" when the stored node lacks it.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class FingerprintNode : APConfigBase
    {
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MFingerprint>();
        }

        public MFingerprint DataModel = new MFingerprint();

        public  FingerprintNode ()
        {
            NodeName = "Fingerprint";
            defaultNodeData["FingerprintIdType"] = "EmployeeID";
            LoadData();
        }


    }
}
