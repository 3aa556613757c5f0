/*
 * Plain data holder for one controller's status: a base part with a serial and an online flag, and
 * a door part with a serial, a door-status byte and per-lift-door values.
 */
using System;

namespace WebServer.Controller.DataModel
{
    public class MControlAllStatus
    {
        public MBaseStatus mBaseStatus = new MBaseStatus();
        public MDoorStatus mDoorStatus = new MDoorStatus();
        public class MBaseStatus
        {
            public string Serial { get; set; }
            public bool Online { get; set; }
        }
        public class MDoorStatus
        {
            public MDoorStatus()
            {
                // Allocated with 64 zeroed entries, so a new instance already has an array to
                // index.
                LiftDoorStatus = new int[64];
            }
            public string Serial { get; set; }
            public Byte DoorStatus { get; set; }
            public int[] LiftDoorStatus { get; set; }
        }
    }
}
