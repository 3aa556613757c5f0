using System.Collections;
namespace WebServer
{
    public class AcsFilterBase
    {
        /// <summary>
        /// http访问过滤
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual bool IsPassAcs(Hashtable data)
        {
            // The base filter lets every request through. Subclasses override it to reject
            // requests.
            return true;
        }
    }
}
