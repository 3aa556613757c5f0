/*
 * Classifies numeric event type codes as entry or exit events. The static constructor parses the
 * two comma lists once into lookup tables plus their union. The object overloads parse the value's
 * text before the lookup and return false for null, empty or non-integer input instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AcsSystem
{
    /// <summary>
    /// 进出事件类型判断
    /// </summary>
    public class EventTypeHandle
    {
        /// <summary>
        /// Only the keys matter; the stored 0 values are never read.
        /// </summary>
        private static Dictionary<int, int> InOutEventType = new Dictionary<int, int>();
        private static Dictionary<int, int> InEventType = new Dictionary<int, int>();
        private static Dictionary<int, int> OutEventType = new Dictionary<int, int>();

        /// <summary>
        /// These lists are parsed when the type initializes. A non-integer entry makes the first
        /// use throw TypeInitializationException, and a code placed in both lists makes
        /// ToDictionary throw on the duplicate key.
        /// </summary>
        public static readonly string InStatusStr = "11,20,22,24,26,32,62";
        public static readonly string OutStatusStr = "10,21,23,25,27,33,63";

        static EventTypeHandle()
        {
            foreach (string type in InStatusStr.Split(','))
            {
                InEventType[int.Parse(type)] = 0;
            }
            foreach (string type in OutStatusStr.Split(','))
            {
                OutEventType[int.Parse(type)] = 0;
            }
            InOutEventType = InEventType.Concat(OutEventType).ToDictionary(t => t.Key, t => t.Value);
        }

        public EventTypeHandle()
        {
        }

        public static bool IsInEventType(object type)
        {
            try
            {
                if (type == null || string.IsNullOrEmpty(type.ToString()))
                {
                    return false;
                }
                // int.Parse accepts surrounding spaces, so " 11 " counts as an entry code, while
                // "11.0" throws and yields false.
                return IsInEventType(int.Parse(type.ToString()));
            }
            catch
            {
                return false;
            }
        }

        public static bool IsInEventType(int type)
        {
            return InEventType.ContainsKey(type);
        }

        public static bool IsOutEventType(int type)
        {
            return OutEventType.ContainsKey(type);
        }

        public static bool IsOutEventType(object type)
        {
            try
            {
                if (type == null || string.IsNullOrEmpty(type.ToString()))
                {
                    return false;
                }
                return IsOutEventType(int.Parse(type.ToString()));
            }
            catch
            {
                return false;
            }
        }

        public static bool IsIntOutEventType(object type)
        {
            try
            {
                if (type == null || string.IsNullOrEmpty(type.ToString()))
                {
                    return false;
                }
                return IsIntOutEventType(int.Parse(type.ToString()));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True for a code in either list: 10 and 11 both give true, and 12 gives false.
        /// </summary>
        public static bool IsIntOutEventType(int type)
        {
            return InOutEventType.ContainsKey(type);
        }
    }
}
