// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization, not served here): the bundle types
// BundleConfig names. Bundles are kept in a list; no minification (pages reference their scripts directly).
using System.Collections.Generic;

namespace System.Web.Optimization
{
    /// <summary>A set of files served under one virtual path.</summary>
    public class Bundle
    {
        public string Path { get; private set; }
        public List<string> Files { get; } = new List<string>();
        public Bundle(string virtualPath) { Path = virtualPath; }
        public Bundle Include(params string[] virtualPaths) { Files.AddRange(virtualPaths); return this; }
    }

    public class ScriptBundle : Bundle { public ScriptBundle(string virtualPath) : base(virtualPath) { } }
    public class StyleBundle : Bundle { public StyleBundle(string virtualPath) : base(virtualPath) { } }

    /// <summary>The bundles of the application.</summary>
    public class BundleCollection : List<Bundle> { }

    /// <summary>Global bundle table.</summary>
    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
        public static bool EnableOptimizations { get; set; }
    }
}
