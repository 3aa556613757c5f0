/*
 * Shared first-in, first-out list of event Hashtables, locked on the list itself for both adding
 * and taking.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;

namespace WebServer.CardConfirm
{
    public class EventQueue
    {
        public static List<Hashtable> qu = new List<Hashtable>();
        public static void Add(Hashtable data)
        {
            lock (qu)
            {
                qu.Add(data);
            }
        }
        public static Hashtable Get()
        {
            lock (qu)
            {
                // Throws ArgumentOutOfRangeException when the list is empty, so callers must know
                // an item is present.
                Hashtable data = qu[0];
                qu.RemoveAt(0);
                return data;
            }
        }
    }
}
