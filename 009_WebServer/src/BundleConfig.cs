/*
 * Declares a class whose only constructor does nothing at all.
 */
using System.Web;

namespace WebServer
{
    public class BundleConfig
    {
        public BundleConfig()
        {
        }
    }
}
