/*
 * Shapes for deserializing a login reply: a code and message plus data carrying the token, an
 * access list, a login level and an idle expiry.
 */
using System.Collections.Generic;

namespace WebServer.Face.HKZH_G5Face
{
    class MHKZHG5_LoginRet
    {
        public class Data
        {
            public string jtoken { get; set; }
            public List<string> jacl { get; set; }
            public int loginLevel { get; set; }
            public int expiresIdle { get; set; }
        }

        public class Root
        {
            public int code { get; set; }
            public string msg { get; set; }
            public Data data { get; set; }
        }
    }
}
