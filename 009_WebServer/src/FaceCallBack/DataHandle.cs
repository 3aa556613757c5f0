/*
 * Base converter from callback JSON; the default returns an empty Hashtable.
 */
using System.Collections;

namespace WebServer.FaceCallBack
{
    public class DataHandle
    {
        public virtual Hashtable DataToHashtable(string json)
        {
            return new Hashtable();
        }
    }
}
