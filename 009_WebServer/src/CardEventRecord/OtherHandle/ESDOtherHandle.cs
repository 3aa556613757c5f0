/*
 * Fills an event's ESD mode, resistance, result and values from the JSON in MTmpCardEvent.ESD. It
 * leaves them untouched when the text is empty or does not decode to a non-empty table.
 * CardEventRecordSaveBase uses it instead of the base handler when ESD is enabled.
 */
using System.Collections;
namespace WebServer.CardEventRecord.OtherHandle
{
    public class ESDOtherHandle : OtherHandleBase
    {
        public override void SetOtherData(MTmpCardEvent m, Model.MTEvent mte)
        {
            string ESD = m.ESD;
            if (string.IsNullOrEmpty(ESD))
            {
                return;
            }
            Hashtable h = APExternal.Decode(ESD) as Hashtable;
            if (h == null || h.Count == 0)
            {
                return;
            }
            mte.ESDMode = APExternal.ToString(h["ESDMode"], "");
            mte.ESDResistance = APExternal.ToString(h["ESDResistance"], "");
            mte.ESDResult = APExternal.ToString(h["ESDResult"], "");
            // ESDValues is a JSON string nested inside the ESD JSON, so it is decoded a second
            // time.
            mte.ESDValues = AcsSystem.APJson.JsonToModel<Hashtable>(APExternal.ToString(h["ESDValues"], ""));
        }
    }
}
