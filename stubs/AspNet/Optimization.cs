// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization, not served here): the one type
// BundleConfig names. BundleConfig.RegisterBundles registers nothing (pages reference their scripts directly).
namespace System.Web.Optimization
{
    /// <summary>The bundles of the application.</summary>
    public class BundleCollection { }
}
