/*
 * Data holder that pairs a KQObject and ObjectID with a start and end time.
 */
using System;

namespace WebServer.HttpCard.Acs.AcsTimeSystem
{
    public class MTimeSystem
    {
        public int KQObject { get; set; }
        public int ObjectID { get; set; }
        public DateTime STime { get; set; }
        public DateTime ETime { get; set; }
    }

}
