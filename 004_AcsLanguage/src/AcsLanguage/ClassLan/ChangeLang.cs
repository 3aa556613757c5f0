/*
 * Builds an in-memory translation table, mapping each section name to its key-value pairs, from
 * INI files in the INI folder of the application base directory, and answers lookups from it.
 * LoadIni always reads zh-CN.ini through the Windows profile API. For en-US it also reads
 * en-US.ini and fills every section or key the English file lacks with the Chinese text, both in
 * memory and by writing it into en-US.ini with a [G] prefix. The lookup methods read the shared
 * static table, so they return only defaults until LoadIni has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AcsLanguage
{
    public class ChangeLang
    {
        /// <summary>
        /// Active table, replaced or cleared by LoadIni and read by both lookup methods; a section
        /// whose read failed is stored with a null map.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
        static string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        public ChangeLang()
        {

        }
        /// <summary>
        /// 读取键值对
        /// </summary>
        /// <param name="node"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetKeys(string node, string fileName)
        {
            string aa = "";
            try
            {
                // 20480 bytes hold 10240 UTF-16 characters, which is the size in characters passed
                // to the Unicode API, so a longer section comes back truncated.
                byte[] buffer = new byte[20480];
                GetPrivateProfileSection(node, buffer, buffer.Length / 2, fileName);
                // The API returns key=value entries, each ended by a NUL; trimming the NULs at the
                // ends and splitting on NUL gives one string per entry. An empty section decodes
                // to one empty string, which the loop skips, so the result is an empty dictionary.
                string[] tmp = Encoding.Unicode.GetString(buffer).Trim('\0').Split('\0');
                if (tmp == null)
                {
                    LanguageLog.SetLog("tmp=null");
                }
                if (tmp.Length == 0)
                {
                    LanguageLog.SetLog("tmp=0");
                }
                Dictionary<string, string> res = new Dictionary<string, string>();

                foreach (string entry in tmp)
                {
                    aa = entry;
                    if (!string.IsNullOrEmpty(entry))// 用等号来分割字符串
                    {
                        // Only the text between the first and second '=' becomes the value, so
                        // entry A=b=c gives key A with value b. Entries without '=' are skipped,
                        // and for a repeated key the first one wins.
                        string[] strL = entry.Split('=');
                        if (strL.Length > 1 && !res.ContainsKey(strL[0]))
                            res.Add(strL[0], strL[1]);
                    }
                }

                return res;
            }
            catch (Exception E)
            {
                LanguageLog.SetLog("Changelang:" + E.Message + "path:" + fileName + ",meeWntry=" + aa + ",node=" + node);
                // LoadIni stores this null as the section's map; MergeIniDictionaries skips it and
                // GetBackstageString turns the resulting exception into an empty string.
                return null;
            }
        }

        /// <summary>
        /// 获取节点名称
        /// </summary>
        /// <param name="iniFile"></param>
        /// <returns></returns>
        private static string[] INIGetAllSectionNames(string iniFile)
        {
            string[] result = new string[0];
            try
            {

                uint MAX_BUFFER = 32767;
                IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER * 2);
                if (System.IO.File.Exists(iniFile))
                {
                    // The count returned is in characters, excluding the final terminator, and 0
                    // means no section names or a failed read.
                    uint bytesReturned = GetPrivateProfileSectionNames(pReturnedString, MAX_BUFFER, iniFile);
                    if (bytesReturned != 0)
                    {
                        // Names come back separated by NULs; RemoveEmptyEntries drops the empties
                        // left by the terminators, and a missing file leaves the empty array.
                        result = Marshal.PtrToStringAuto(pReturnedString, (int)bytesReturned).ToString().Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                Marshal.FreeCoTaskMem(pReturnedString);

                return result;
            }
            catch (Exception E)
            {
                LanguageLog.SetLog("Changelang:" + E.Message + "path:" + iniFile);
            }
            return result;

        }
        /// <summary>
        /// 读取
        /// </summary>
        /// <param name="lpAppName"></param>
        /// <param name="lpszReturnBuffer"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int nSize, string lpFileName);

        /// <summary>
        /// 获取所有节点名称
        /// </summary>
        /// <param name="lpszReturnBuffer"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, UInt32 nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]//返回0表示失败，非0为成功
        private static extern long WritePrivateProfileString(string section, string key,
            string value, string file);


        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="LAN"></param>
        public static void LoadIni(string LAN)
        {
            // The Chinese table is always built because it becomes either the active table or the
            // fallback source for English.
            Dictionary<string, Dictionary<string, string>> dicc = new Dictionary<string, Dictionary<string, string>>();
            string[] strArray = INIGetAllSectionNames(zhFile);
            if (strArray.Count() > 0)
            {
                foreach (string astr in strArray)
                {
                    Dictionary<string, string> keys = GetKeys(astr, zhFile);
                    if (!dicc.ContainsKey(astr))
                        dicc.Add(astr, keys);

                }
            }
            // Only the exact string en-US selects English; any other value, including null, makes
            // the Chinese table active.
            if (LAN == "en-US")
            {
                // This local hides the static path field, which is why the next line names
                // ChangeLang.path explicitly.
                string path = @"INI/en-US.ini";
                path = ChangeLang.path + path;

                dic.Clear();
                string[] arrSection = INIGetAllSectionNames(path);
                if (arrSection.Count() > 0)
                {
                    foreach (string Keys in arrSection)
                    {
                        Dictionary<string, string> keys = GetKeys(Keys, path);
                        if (!dic.ContainsKey(Keys))
                            dic.Add(Keys, keys);
                    }
                }
                // Fills the gaps in dic in place and writes them to en-US.ini; the return value is
                // dic itself, so discarding it loses nothing.
                MergeIniDictionaries(dicc, dic, path);
            }
            else
            {
                dic = dicc;
            }
        }


        /// <summary>
        /// Copies into dicB each section and key of dicA that dicB lacks, never overwriting an
        /// existing dicB value, and writes each copied key to iniFilename with [G] before its
        /// value. Example: if dicA has section S with keys A and B, and dicB has S with only A,
        /// then dicB[S][B] gets dicA's value without a prefix, while the file gains B=[G] followed
        /// by that value, so the next load reads the prefixed text.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> MergeIniDictionaries(
            Dictionary<string, Dictionary<string, string>> dicA,
            Dictionary<string, Dictionary<string, string>> dicB,
            string iniFilename)
        {
            // 遍历 dicA 的键
            foreach (var key in dicA.Keys)
            {
                // Null maps come from sections whose read failed; they are neither copied nor
                // written.
                if (dicA[key] == null)
                    continue;
                // 如果键在 dicB 中不存在，则直接复制
                if (!dicB.ContainsKey(key))
                {
                    dicB[key] = new Dictionary<string, string>(dicA[key]);
                    foreach (var innerKey in dicA[key].Keys)
                    {
                        var value = dicA[key][innerKey];
                        // 写入字符串到 INI 文件指定的键值
                        WritePrivateProfileString(key, innerKey, "[G]"+ value, iniFilename);
                    }
                }
                else
                {
                    // 键在 dicB 中存在，逐个检查内部键
                    var innerDic = dicB[key];
                    foreach (var innerKey in dicA[key].Keys)
                    {
                        var value = dicA[key][innerKey];
                        if (!innerDic.ContainsKey(innerKey))
                        {
                            // 内部键在 dicB 的子字典中不存在，则添加
                            innerDic[innerKey] = value;
                            // 写入字符串到 INI 文件指定的键值
                            WritePrivateProfileString(key, innerKey, "[G]" + value, iniFilename);
                        }
                    }
                }
            }

            return dicB;
        }
        /// <summary>
        /// 获取级节点下的数据
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetSectionData(string node)
        {
            // Returns the live inner map, so a caller's changes alter the active table; a section
            // stored as null returns null.
            if (dic.ContainsKey(node))
                return dic[node];
            else
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// 获取配置文件的信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="node"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        public static string GetBackstageString(string key, string node = "Backstage", string defaultString = "")
        {
            try
            {
                if (dic.ContainsKey(node) && dic[node].ContainsKey(key))
                {
                    return dic[node][key].ToString();
                }
                else
                {
                    return defaultString;
                }
            }
            catch
            {

            }
            // Reached only after an exception, so in that case the caller's defaultString is
            // ignored.
            return "";
        }

        static readonly string zhFile = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"INI/zh-CN.ini";
    }
}
