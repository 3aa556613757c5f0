/*
 * Holds a process-wide map from key to ArrayList, and every access to the map locks the
 * dictionary. A shared timestamp gates the map: until the clock passes that time, GetCache returns
 * null and AddCache discards its data. ClearCache empties the map and moves the gate one minute
 * ahead, so caching resumes only a minute after each clear.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer.Controller.CloudHttp
{
    public class HttpCardCache
    {
        private static Dictionary<String, ArrayList> arr;

        private static DateTime time;
        static HttpCardCache()
        {
            arr = new Dictionary<string, ArrayList>();
            time = DateTime.Now;
            time = DateTime.Now.AddMinutes(1);
        }
        public static ArrayList GetCache(String key)
        {
            lock (arr)
            {
                if (DateTime.Now > time && arr.ContainsKey(key))
                {
                    return arr[key];
                }
            }
            return null;
        }
        public static void ClearCache()
        {
            time = DateTime.Now.AddMinutes(1);
            lock (arr)
            {
                arr.Clear();
            }
        }
        public static void AddCache(String key, ArrayList data)
        {
            lock (arr)
            {
                if (DateTime.Now > time)
                {
                    arr[key] = data;
                }
            }
        }
    }
}
