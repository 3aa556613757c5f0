/*
 * Serializes an object to JSON with JavaScriptSerializer. If serialization fails, for example on a
 * circular reference, it returns an empty string instead of throwing.
 */
using System.Web.Script.Serialization;

namespace WebSockeTool
{
    public class JsonHelper
    {
        /// <summary>
        /// 对象转JSON
        /// </summary>
        public static string Encode(object o)
        {
            try
            {
                return new JavaScriptSerializer().Serialize(o);
            }
            catch
            {
                return "";
            }
        }
    }
}
