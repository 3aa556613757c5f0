/*
 * Request and reply shapes for sending or deleting personnel in lists; the single-letter
 * properties are serialized under those names.
 */
using System.Collections.Generic;

namespace WebServer.Face.HKZH_G5Face
{
    class MHKZHG5_PersonnelSend
    {
        public class Root
        {
            public bool isPart { get; set; }
            public List<ListItem> list { get; set; }
        }

        public class ListItem
        {
            public int i { get; set; }
            public string n { get; set; }
            public string c { get; set; }
            public string f { get; set; }
            /// <summary>
            /// t defaults to 1 in both item types, so it is sent as 1 unless set.
            /// </summary>
            public int t { get; set; } = 1;
        }

        public class RootDelete
        {
            public bool isPart { get; set; }
            public List<ListDeleteItem> list { get; set; }
        }

        public class ListDeleteItem
        {
            public int i { get; set; }
            public int t { get; set; } = 1;
        }

        public class MRet
        {
            public int code { get; set; }
            public string msg { get; set; }
        }
    }
}
