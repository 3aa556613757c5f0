/*
 * RegisterAuth has an empty body, so calling it registers nothing.
 */
using System.Web;

namespace AcsBS
{
    public static class AuthConfig
    {
        public static void RegisterAuth()
        {
        }

    }
}
