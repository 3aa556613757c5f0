/*
 * Copies ip, time and userid from a JSON callback into the common Hashtable, with time left
 * unformatted; all three keys must be present, or calling ToString on a missing one throws.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System.Collections;

namespace WebServer.FaceCallBack
{
    public class ZkDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            Hashtable hashtable = APExternal.JsonToModel<Hashtable>(json);
            Hashtable combox = new Hashtable();
            combox["ip"] = hashtable["ip"].ToString();
            combox["time"] = hashtable["time"].ToString();
            combox["id"] = hashtable["userid"].ToString();
            return combox;
        }
    }
}
