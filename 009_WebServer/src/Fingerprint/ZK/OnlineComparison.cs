/*
 * Keeps an in-memory fingerprint matcher built on the libzkfpcsharp SDK. LoadZKFingerSDK starts
 * the SDK and opens its matching database. If at least one device is counted, it loads every
 * stored template from DALEmployee.QueryFingerprint into that database and fills a Hashtable that
 * maps each row ID to its EmployeeID. AddOneDBFinger and DeleteOneDBFinger keep the SDK database
 * and that table in step by row ID. ComparativeFingerprint identifies a captured template and
 * turns the matched ID back into an employee number, returning 0 when nothing matches or anything
 * throws. LoadZKFingerSDK must run first, because it creates the table and the lock object that
 * the other methods use.
 */
using System;
using System.Collections;
using System.Data;
using libzkfpcsharp;

namespace WebServer.Fingerprint.ZK
{
    //指纹比对工具类
    public class OnlineComparison
    {
        //内存缓存用户指纹数据列表
        static Hashtable FingerprintList;
        /// <summary>
        /// Handle from zkfp2.DBInit that every add, delete and identify call shares. It stays
        /// IntPtr.Zero until LoadZKFingerSDK runs.
        /// </summary>
        static IntPtr dbHandle = IntPtr.Zero;
        static object IsLockl;
        /// <summary>
        /// Set to true only when the SDK reports a device. DeleteOneDBFinger checks it before
        /// touching the SDK database, and callers read it through GetIsOpen.
        /// </summary>
        static bool IsOpen = false;

        public static bool GetIsOpen()
        {
            return IsOpen;
        }

        //加载中控sdk
        public static void LoadZKFingerSDK()
        {
            try
            {
                FingerprintList = new Hashtable();
                IsLockl = new object();
                zkfp2.Init();
                dbHandle = zkfp2.DBInit(); //数据库连接句柄
                int ret = zkfperrdef.ZKFP_ERR_OK; //ZKFP_ERR_OK:0表示成功
                if (ret == zkfperrdef.ZKFP_ERR_OK)
                { 

                    // With no device, the SDK is shut down through Terminate and IsOpen stays
                    // false, so no templates are loaded.
                    int cnt = zkfp2.GetDeviceCount();
                    if (cnt > 0)
                    {
                        IsOpen = true;
                        //加载指纹数据
                        LoadDBFinger();
                    }
                    else
                    {
                        zkfp2.Terminate();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        private static void LoadDBFinger()
        {
            try
            {
                DataTable dt = DALEmployee.QueryFingerprint();
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each Fingerprint column holds a Base64 template. The SDK stores it under
                        // the row ID, and FingerprintList maps that same ID to EmployeeID so an
                        // identify result can become an employee number. A row that fails to
                        // convert ends the loop through the catch, and the rows after it are not
                        // loaded.
                        byte[] tpTemplate = System.Convert.FromBase64String(dt.Rows[i]["Fingerprint"].ToString());
                        int ret = zkfp2.DBAdd(dbHandle, int.Parse(dt.Rows[i]["ID"].ToString()), tpTemplate);
                        FingerprintList[int.Parse(dt.Rows[i]["ID"].ToString())] = int.Parse(dt.Rows[i]["EmployeeID"].ToString());
                    }
                }
            }
            catch (Exception a)
            {

            }
        }

        /// <summary>
        /// 根据ID添加一个指纹数据
        /// </summary>
        /// <param name="id">连续的ID,而不是EmployeeID，因为EmployeeID不是连续的</param>
        /// <param name="EmployeeID">工号</param>
        /// <param name="Fingerprint">指纹模板</param>
        public static void AddOneDBFinger(int id, int EmployeeID, string Fingerprint)
        {
            try
            {
                byte[] fpByte = System.Convert.FromBase64String(Fingerprint);
                // Deleting the ID first lets this call replace a template already stored under the
                // same ID.
                zkfp2.DBDel(dbHandle, id);
                int ret = zkfp2.DBAdd(dbHandle, id, fpByte);
                FingerprintList[id] = EmployeeID;
            }
            catch (Exception a)
            {

            }
        }
        /// <summary>
        /// 根据ID删除一个指纹
        /// </summary>
        /// <param name="id">ID为索引</param>
        public static void DeleteOneDBFinger(int id)
        {
            try
            {
                // The table entry is removed even when no device is open. The SDK database is
                // touched only when IsOpen is true.
                FingerprintList.Remove(id);
                if (IsOpen)
                {
                    zkfp2.DBDel(dbHandle, id);
                }
            }
            catch (Exception a)
            {

            }
        }

        /// <summary>
        /// 接受中控指纹，对比指纹数据库是否有相同指纹
        /// </summary>
        /// <param name="data"></param>
        public static int ComparativeFingerprint(byte[] data)
        {
            // Serializes identify calls on the shared handle. Add and delete do not take this
            // lock.
            lock (IsLockl)
            {
                try
                {
                    int fid = 0, score = 0;
                    // DBIdentify fills fid with the matched ID and score with its score. Only a
                    // positive score is treated as a match, and fid is then looked up in
                    // FingerprintList.
                    int ret = zkfp2.DBIdentify(dbHandle, data, ref fid, ref score);
                    if (0 < score)
                    {
                        int EmployeeID = APExternal.ToInt(FingerprintList[fid],0);
                        return EmployeeID;
                    }
                    return 0;///工号不存在，错误指纹
                }
                catch (Exception a)
                {
                }
                return 0;
            }
        }
    }
}
