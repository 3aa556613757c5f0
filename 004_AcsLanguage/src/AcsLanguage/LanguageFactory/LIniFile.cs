/*
 * Wraps one INI file path so single values can be read and written through the Windows profile
 * API. GetString reads only from the Language section, while WriteIniData writes to any section;
 * both act only while the file exists, so neither creates it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;

namespace AcsLanguage
{
    public class LIniFile
    {
        #region API函数声明
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
            int size, string filePath);
        #endregion
        private string m_iniFilePath = "";
        public LIniFile(string iniPath)
        {
            m_iniFilePath = iniPath;
        }

        /// <summary>
        /// 获取键值
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        public string GetString(string Key)
        {
            if (File.Exists(m_iniFilePath))
            {
                StringBuilder temp = new StringBuilder(1024);
                // At most 1023 characters fit beside the terminator, so longer values are
                // truncated; a missing key yields the empty default.
                GetPrivateProfileString("Language", Key, "", temp, 1024, m_iniFilePath);
                return temp.ToString();
            }
            return String.Empty;
        }

        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <param name="iniFilePath"></param>
        /// <returns></returns>
        public bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
        {
            if (File.Exists(m_iniFilePath))
            {
                // The API returns 0 on failure; any other value maps to true.
                if (WritePrivateProfileString(Section, Key, Value, m_iniFilePath) == 0)
                { return false; }
                else { return true; }
            }
            else { return false; }
        }
    }
}
