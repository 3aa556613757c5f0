/*
 * Keeps process-wide static registries for TCP clients and timed callbacks. Start uses a lock and
 * a flag, so the state-checking work item is queued on the thread pool at most once. AddTaskTime
 * groups callbacks into multicast delegates of at most ten targets each. Full groups are parked in
 * listTts, and DeleteTaskTime removes a callback from every parked group and from the current one.
 */
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using AcsTcp.Client;

namespace AcsTcp
{
    /// <summary>
    /// 类名：TcpClientTimer
    /// 功能: 超时类
    /// </summary>
    public class TcpClientTimer
    {
        private static List<TcpClient> list = new List<TcpClient>();

        private static bool isStart = false;
        private static object olock = 0;

        private static int indrex = 0;

        private static int ThreadMax = 10;
        private static object ThreadMaxLock = 0;

        public delegate void taskTime();
        public static taskTime tts;
        private static List<taskTime> listTts = new List<taskTime>();
        public static void AddTcpClient(TcpClient tc)
        {
            indrex = 0;
            // The lock is on the list itself, so other code touching the list must lock the same
            // object.
            lock (list)
            {
                list.Add(tc);
            }
        }

        public static void Start()
        {
            lock (olock)
            {
                if (!isStart)
                {
                    isStart = true;
                    ThreadPool.QueueUserWorkItem(TestingState);
                }
            }
        }
   

        public static void AddThreadMax()
        {
            ThreadMax++;
        }

        public static void AddTaskTime(taskTime ts)
        {
            // Example: when tts already holds ten targets, the eleventh call moves that group into
            // listTts, and tts becomes a new delegate holding only ts.
            if (tts==null||tts.GetInvocationList().Length<10)
            {
                tts += ts;
                return;
            }
            else
            {
                listTts.Add(tts);
                tts = new taskTime(ts);
            }
        }
        public static void DeleteTaskTime(taskTime ts)
        {
            lock (listTts)
            {
                for (int i = 0; i < listTts.Count; i++)
                {
                    listTts[i] -= ts;
                }
                tts -= ts;
            }
        }
        private static void TestingState(object o)
        {
         
        }
        public static void timerTick2(object o)
        {
         
        }
    }
}
