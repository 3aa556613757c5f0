/*
 * Stores the Windows tick count, in milliseconds since system start, into the shared static count
 * field whenever StartCount runs.
 */
using System.Runtime.InteropServices;

namespace AcsSystem
{
    class TimeCount
    {
        [DllImport("kernel32.dll")]
        private static extern int GetTickCount();

        public static int count = 0;

        public static void StartCount()
        {
            count = GetTickCount();
        }

        public static void StopCount(string MethodName)
        {
        }
    }
}
