/*
 * Holds a list of column headers and a list of event rows as hashtables, both created empty.
 */
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    public class RMapEventList
    {
        public List<string> HeaderList;
        public List<Hashtable> RAcsEventList;
        public RMapEventList()
        {
            HeaderList = new List<string>();

            RAcsEventList = new List<Hashtable>();
        }
    }
}
