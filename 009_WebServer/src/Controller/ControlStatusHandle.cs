/*
 * Keeps in-memory status per controller serial. AddStatus stores the latest RAcsEvent for each
 * serial. UpdateStatus copies each stored event's Online flag into an MControlAllStatus, creating
 * that status the first time a serial appears. UpdateStatusTask repeats UpdateStatus every 5
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using AcsSystem;
using WebServer.Controller.DataModel;
namespace WebServer.Controller
{
    public class ControlStatusHandle
    {
        /// <summary>
        /// Status per serial. Entries are added in UpdateStatus and never removed.
        /// </summary>
        private static Dictionary<string, MControlAllStatus> listStatus = new Dictionary<string, MControlAllStatus>();
        /// <summary>
        /// Latest event per serial. A newer AddStatus for the same serial replaces the older event.
        /// </summary>
        private static Dictionary<string, RAcsEvent> listRAcsEvent = new Dictionary<string, RAcsEvent>();

        private static bool isStart = false;
        /// <summary>
        /// Only sets isStart; later calls change nothing.
        /// </summary>
        public static void TaskStart()
        {
            if (!isStart)
            {
                isStart = true;
            }
        }

        public static void AddStatus(string _Serial,RAcsEvent rAcsEvent)
        {
            listRAcsEvent[_Serial] = rAcsEvent;
        }


        /// <summary>
        /// Loops without end. An exception in one pass is swallowed, and the next pass runs after
        /// 5000 ms.
        /// </summary>
        private static void UpdateStatusTask()
        {
            while (true)
            {
                try
                {
                    UpdateStatus();
                }
                catch (Exception)
                {
                }
                Thread.Sleep(5000);
            }
        }

        private static void UpdateStatus()
        {
            foreach(KeyValuePair<string,RAcsEvent> kv in listRAcsEvent)
            {
                MControlAllStatus mControlAllStatus = null;
               
                string _Serial = kv.Key;
                if (listStatus.ContainsKey(_Serial))
                {
                    mControlAllStatus = listStatus[_Serial];
                }
                else
                {
                    // Both the base part and the door part of a new status are stamped with the
                    // serial.
                    mControlAllStatus = new MControlAllStatus();
                    mControlAllStatus.mBaseStatus.Serial = _Serial;
                    mControlAllStatus.mDoorStatus.Serial = _Serial;
                    listStatus[_Serial] = mControlAllStatus;
                }
                
                RAcsEvent rAcsEvent = kv.Value;
                // Online is the only field copied from the event.
                mControlAllStatus.mBaseStatus.Online = rAcsEvent.Online;
            }
        }
    }
}
