/*
 * Configures MVC routing: .axd and .asmx handler URLs are excluded from MVC, and all other paths
 * map to controller/action/id, with Home/Login as the default and id optional.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace AcsBS
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.IgnoreRoute("{resource}.asmx/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Login", id = UrlParameter.Optional }
            );

        }
    }
}
