/*
 * Gives the face side and the controller side of one capture the same GUID name for each
 * controller ID. Whichever of GetCaptureName (face) or GetCaptureNameD (controller) arrives first
 * creates an entry with a new GUID and sets its own flag. When the other side arrives while that
 * entry still exists, it receives the same name and removes the entry. A task begun by the static
 * constructor sweeps every three seconds and drops entries older than three seconds, so the two
 * calls must come within about three to six seconds. The dog dictionary is separate and only
 * records IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer.FaceCallBack
{
    public class FaceCaptureHandle
    {
        private class FaceCapture
        {
            public FaceCapture()
            {
                face = false;
                control = false;
                time = DateTime.Now;
            }

            public string name { get; set; }

            public bool face { get; set; }

            public bool control { get; set; }

            public DateTime time { get; set; }
        }

        private static Dictionary<int, FaceCapture> captureList = new Dictionary<int, FaceCapture>();

        private static Dictionary<int, int> dog = new Dictionary<int, int>();

        static FaceCaptureHandle()
        {
            Task.Factory.StartNew(TaskClear);
        }

        static void TaskClear()
        {
            while (true)
            {
                try
                {
                    lock (captureList)
                    {
                        // An entry expires once its time is more than 3 s old; one created at
                        // 10:00:00 is removed by the first sweep after 10:00:03.
                        var tk = captureList.Where(t => t.Value.time.AddSeconds(3) < DateTime.Now).Select(t => new { key = t.Key });

                        if (tk.Count() > 0)
                        {
                            // Keys are copied out first because removing from captureList while
                            // enumerating the lazy query over it would throw.
                            int[] keys = new int[tk.Count()];
                            int i = 0;
                            foreach (var item in tk)
                            {
                                keys[i] = item.key;
                                i++;
                            }
                            for (int j = 0; j < keys.Length; j++)
                            {
                                captureList.Remove(keys[j]);
                            }
                        }
                    }
                    
                }
                catch(Exception ex)
                {

                }
                Thread.Sleep(3000);
            }
        }

        public static string GetCaptureName(int ControlID)
        {
            lock (captureList)
            {
                if (captureList.ContainsKey(ControlID))
                {
                    FaceCapture fc = captureList[ControlID];
                    // The controller side is already waiting, so its name is handed back and the
                    // pair ends.
                    if (fc.control)
                    {
                        captureList.Remove(ControlID);
                        return fc.name;
                    }
                    else
                    {
                        // A second face call before any controller call replaces the name with a
                        // new GUID and restarts the three-second window.
                        fc.name = Guid.NewGuid().ToString();
                        fc.face = true;
                        fc.time = DateTime.Now;
                        return fc.name;
                    }
                }
                else
                {
                    FaceCapture fc = new FaceCapture();
                    fc.name = Guid.NewGuid().ToString();
                    fc.face = true;
                    captureList[ControlID] = fc;
                    return fc.name;
                }
            }
        }

        public static void SetFaceDog(int id)
        {
            // Ids below 1 are ignored, so IsContainsKey stays false for them.
            if (id < 1)
            {
                return;
            }

            dog[id] = 0;
        }

        public static bool IsContainsKey(int id)
        {
            return dog.ContainsKey(id);
        }

        public static string GetCaptureNameD(int ControlID)
        {
            lock (captureList)
            {
                if (captureList.ContainsKey(ControlID))
                {
                    FaceCapture fc = captureList[ControlID];
                    if (fc.face)
                    {
                        captureList.Remove(ControlID);
                        return fc.name;
                    }
                    else
                    {
                        fc.name = Guid.NewGuid().ToString();
                        fc.control = true;
                        fc.time = DateTime.Now;
                        return fc.name;
                    }
                }
                else
                {
                    FaceCapture fc = new FaceCapture();
                    fc.name = Guid.NewGuid().ToString();
                    fc.control = true;
                    captureList[ControlID] = fc;
                    return fc.name;
                }
            }
        }
    }
}
