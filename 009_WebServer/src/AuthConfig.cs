/*
 * Provides an empty RegisterOpenAuth hook; calling it changes nothing.
 */
using System.Web;

namespace WebServer
{
    public static class AuthConfig
    {
        public static void RegisterOpenAuth()
        {
        }
    }
}
