/*
 * Holds the whole Ap.config file in one static Hashtable, loaded once from the application base
 * folder when the class is first used. Nodes are read from it by name, and each write replaces one
 * node and rewrites the entire file.
 */
using System;
using System.Collections;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class ConfigFileHandle
    {
        static readonly string path;
        static Hashtable data;
        /// <summary>
        /// An empty file starts an empty table. A decode or cast failure is logged and leaves data
        /// null; after that, reads return empty tables and writes return false.
        /// </summary>
        static ConfigFileHandle()
        {
            path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Ap.config";
            var content = APFile.Read(path);
            if (content == "")
            {
                data = new Hashtable();
                return;
            }
            try
            {
                data = (Hashtable)APJson.Decode(content);
            }
            catch (Exception e)
            {
                APConfigLog.SetLog(e.ToString());
            }     
        }
        /// <summary>
        /// 读取节点数据
        /// </summary>
        /// <param name="nodeName">节点名称</param>
        /// <returns></returns>
        public static Hashtable GetNodeData(string nodeName)
        {
            try
            {
                if (data == null)
                {
                    return new Hashtable();
                }
                // Hands back the stored Hashtable itself, so a caller that changes it changes the
                // shared in-memory copy.
                var value = data[nodeName];
                if (value == null)
                {
                    return new Hashtable();
                }
                if ( value is Hashtable == false)
                {
                    return new Hashtable();
                }
                else
                {
                    return (Hashtable)value;
                }
            }
            catch (Exception)
            {
                return new Hashtable();
            }
        }
        /// <summary>
        /// 设置节点数据
        /// </summary>
        /// <param name="nodeName">节点名称</param>
        /// <param name="newData">数据</param>
        /// <returns></returns>
        public static bool SetNodeData(string nodeName, Hashtable newData)
        {
            try
            {
                if (data == null)
                {
                    return false;
                }
                // The node is replaced in memory before encoding, so it stays replaced even if the
                // write throws and false is returned.
                data[nodeName] = newData;
                var str = APSystem.Encode(data);
                APFile.Write(path, APJson.ConvertJsonString(str));
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

    }
}
