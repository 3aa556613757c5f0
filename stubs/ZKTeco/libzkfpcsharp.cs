// Stand-in for libzkfpcsharp (ZKTeco fingerprint reader SDK: zkfp2 over the native libzkfp), with the members that
// 009's WebServer.Fingerprint.ZK.OnlineComparison calls. No reader is attached here (GetDeviceCount is 0 unless a test
// sets ReaderCount); the 1:N template cache is real: DBIdentify finds a template equal to the one given (score 100).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace libzkfpcsharp
{
    public class zkfperrdef
    {
        public const int ZKFP_ERR_OK = 0;
        public const int ZKFP_ERR_INVALID_HANDLE = -7;
        public const int ZKFP_ERR_FAIL = -17;
        public const int ZKFP_ERR_NOT_INIT = -23;
    }

    public class zkfp2
    {
        /// <summary>Readers attached (0: none, as on this machine).</summary>
        public static int ReaderCount = 0;
        private static bool inited;
        private static long lastDb;
        private static readonly ConcurrentDictionary<IntPtr, ConcurrentDictionary<int, byte[]>> dbs = new ConcurrentDictionary<IntPtr, ConcurrentDictionary<int, byte[]>>();

        public static int Init()
        {
            inited = true;
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static int Terminate()
        {
            inited = false;
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static int GetDeviceCount()
        {
            return inited ? ReaderCount : zkfperrdef.ZKFP_ERR_NOT_INIT;
        }

        public static IntPtr DBInit()
        {
            IntPtr h = new IntPtr(Interlocked.Increment(ref lastDb));
            dbs[h] = new ConcurrentDictionary<int, byte[]>();
            return h;
        }

        public static int DBAdd(IntPtr dbHandle, int fid, byte[] regTemplate)
        {
            ConcurrentDictionary<int, byte[]> db;
            if (!dbs.TryGetValue(dbHandle, out db)) return zkfperrdef.ZKFP_ERR_INVALID_HANDLE;
            if (regTemplate == null || regTemplate.Length == 0) return zkfperrdef.ZKFP_ERR_FAIL;
            db[fid] = regTemplate;
            return zkfperrdef.ZKFP_ERR_OK;
        }

        public static int DBDel(IntPtr dbHandle, int fid)
        {
            ConcurrentDictionary<int, byte[]> db;
            if (!dbs.TryGetValue(dbHandle, out db)) return zkfperrdef.ZKFP_ERR_INVALID_HANDLE;
            byte[] t;
            return db.TryRemove(fid, out t) ? zkfperrdef.ZKFP_ERR_OK : zkfperrdef.ZKFP_ERR_FAIL;
        }

        public static int DBIdentify(IntPtr dbHandle, byte[] temp, ref int fid, ref int score)
        {
            ConcurrentDictionary<int, byte[]> db;
            if (!dbs.TryGetValue(dbHandle, out db)) return zkfperrdef.ZKFP_ERR_INVALID_HANDLE;
            foreach (KeyValuePair<int, byte[]> kv in db)
            {
                // A template that differs in any byte never matches here, while the SDK also
                // scores near matches from the same finger.
                if (temp != null && kv.Value.SequenceEqual(temp))
                {
                    fid = kv.Key;
                    score = 100;
                    return zkfperrdef.ZKFP_ERR_OK;
                }
            }
            score = 0;
            return zkfperrdef.ZKFP_ERR_FAIL;
        }
    }
}
