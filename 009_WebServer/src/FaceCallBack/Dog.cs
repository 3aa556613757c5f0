/*
 * Keeps a static verification flag up to date from a background loop. Start launches one task that
 * checks at once and then every 600000 ms (ten minutes). Each check calls
 * AcsDog.Dog2.Verification, which fills intControlNum and TypeCode through ref parameters, and
 * copies its result into IsOK and IsLogin. When a check passes, it counts controllers whose Type
 * is a key in chs and whose IsReader is not 1; a count above intControlNum clears IsOK and ends
 * the loop. The GetDog methods only read these flags, so they return false until the first check
 * finishes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer.FaceCallBack
{
    public class Dog
    {
        static Dog()
        {
            // Messages raised by Dog2 go to the callback log with a failure prefix.
            AcsDog.Dog2.mes += mes;
        }

        static bool IsOK = false;

        static int intControlNum = 0;


        static bool isStart = false;

        /// <summary>
        /// Only the keys matter: a controller type counts toward the limit when its key is present,
        /// whatever the stored value.
        /// </summary>
        static Hashtable chs = new Hashtable();

        static void mes(string text)
        {
            AcsBS.FaceCallBackDogLog.SetLog("读狗失败：" + text);
        }
        static string TypeCode = "0";
        static bool IsLogin = false;
        public static bool GetDogVerification()
        {
            return IsOK;
        }

        public static bool GetDogIsLoginVerification()
        {
            return IsLogin;
        }

        /// <summary>
        /// True only when the last check passed and the type code it returned equals typeCode.
        /// </summary>
        public static bool GetDogVerification(string typeCode)
        {
            if (typeCode == TypeCode && IsOK)
            {
                return true;
            }
            return false;
        }

        public static void Start()
        {
            Task.Factory.StartNew(() =>
            {
                // The guard runs inside the task, and isStart is cleared only when the limit is
                // exceeded, so a Start call after that begins a fresh loop.
                if (isStart == false)
                {
                    isStart = true;

                    chs[20] = 0;
                    chs[22] = 0;
                    chs[23] = 0;
                    chs[24] = 0;
                    chs[25] = 0;
                    chs[26] = 0;
                    chs[27] = 0;
                    chs[29] = 0;
                    chs[30] = 0;
                    chs[31] = 0;
                    chs[32] = 0;
                    chs[33] = 0;
                    chs[34] = 0;
                    chs[35] = 0;
                    chs[39] = 0;
                    chs[40] = 0;

                    whileTask();
                }
            });
        }

        static void whileTask()
        {
            while (isStart)
            {
                try
                {
                    string CPUID = "";

                    if (CPUID != "")
                    {
                        if (GetCPUSerialNumber() == CPUID)
                        {
                            IsOK = true;
                        }
                    }
                    else
                    {
                        IsOK = AcsDog.Dog2.Verification(ref intControlNum, ref TypeCode, "46F305AD", "");
                        IsLogin = IsOK;

                        AcsBS.FaceCallBackDogLog.SetLog("yz:" + IsOK.ToString() + " sl:" + intControlNum.ToString());

                        if (IsOK)
                        {
                            var clist = MemoryTBHandle.vControl.QueryAllControlListControlID();

                            // Example: controllers of Type 20, 21 and 22, none used as readers,
                            // count as 2 because 21 is not a key; with intControlNum 1 the loop
                            // stops.
                            int count = clist.AsEnumerable().Where(t => chs[int.Parse(t["Type"].ToString())] != null && !(APExternal.ToInt(t["IsReader"].ToString(), 0) == 1)).Count();
                            if (count > intControlNum)
                            {
                                isStart = false;
                                IsOK = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AcsBS.FaceCallBackLog.SetLog(ex.ToString());
                }
                // Also reached after an exception, so a failed check is retried ten minutes later.
                Thread.Sleep(600000);
            }
        }

        /// <summary>
        /// Returns the trimmed ProcessorId of the first processor WMI reports, or "" when none is
        /// found or the query throws.
        /// </summary>
        public static string GetCPUSerialNumber()
        {
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_Processor");
                string cpuInfo = "";
                foreach (ManagementObject mo in mos.Get().Cast<ManagementObject>())
                {
                    cpuInfo = mo["ProcessorId"].ToString().Trim();
                    break;
                }
                return cpuInfo;
            }
            catch
            {
                return "";
            }
        }
    }
}
