/*
 * Reads and writes key=value pairs in section-headed text files using only managed file calls. It
 * rereads the whole file on each call and rewrites it whole on each write. AddIni creates the file
 * and its folder when they are missing. IniReadValue scans line by line for the first matching key
 * inside a matching section. IniWriteValue replaces the key's line or adds it at the end of its
 * section, and adds the section at the end of the file when the section is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TALSATOR
{
    /// <summary>
    /// INI文件读写（表格参数文件 &lt;TableName&gt;.ini），托管实现，不依赖 kernel32
    /// </summary>
    public class IniHandle
    {
        private string path;
        /// <summary>
        /// Static, so every instance in the process shares one lock and calls run one at a time,
        /// even on different files. This keeps one instance's read from overlapping another's
        /// rewrite of the same path.
        /// </summary>
        private static object olock = new object();

        public IniHandle(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// 文件不存在时创建（连同目录）
        /// </summary>
        public void AddIni()
        {
            lock (olock)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                // Writes an empty file without a byte-order mark, the same encoding that
                // IniWriteValue uses.
                if (!File.Exists(path)) File.WriteAllText(path, "", new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// 读取键值，文件、节或键不存在时返回 ""
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            lock (olock)
            {
                if (!File.Exists(path)) return "";
                bool inSection = false;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string l = raw.Trim();
                    if (l.StartsWith("["))
                    {
                        // Every header line resets the flag, so only keys between the matching
                        // header and the next header are seen. Section names compare
                        // case-insensitively.
                        inSection = l.Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase);
                        continue;
                    }
                    if (!inSection || l.StartsWith(";") || l.StartsWith("#")) continue;
                    int eq = l.IndexOf('=');
                    // eq > 0 skips lines that begin with '='. The first matching key wins, and its
                    // value is trimmed.
                    if (eq > 0 && l.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        return l.Substring(eq + 1).Trim();
                }
                return "";
            }
        }

        /// <summary>
        /// 写入键值，节或键不存在时添加
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            lock (olock)
            {
                List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
                int start = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
                if (start < 0)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    int end = start + 1;
                    while (end < lines.Count && !lines[end].TrimStart().StartsWith("[")) end++;
                    int at = -1;
                    for (int i = start + 1; i < end; i++)
                    {
                        int eq = lines[i].IndexOf('=');
                        if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) { at = i; break; }
                    }
                    if (at >= 0) lines[at] = key + "=" + value;
                    else lines.Insert(end, key + "=" + value);
                }
                File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(false));
            }
        }
    }
}
