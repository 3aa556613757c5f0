/*
 * RegisterBundles adds nothing, leaving the supplied bundle collection exactly as passed.
 */
using System.Web;
using System.Web.Optimization;

namespace AcsBS
{
    public class BundleConfig
    {
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
