/*
 * Reads and overwrites whole text files in UTF-8.
 */
using System.IO;
using System.Text;

namespace AcsSystem
{
    /// <summary>
    /// 文本文件读写
    /// </summary>
    public class APFile
    {
        /// <summary>
        /// 读取文件，文件不存在返回空串
        /// </summary>
        public static string Read(string path)
        {
            // A missing file reads as "" rather than throwing.
            if (!File.Exists(path))
                return "";
            return File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// 写入文件（覆盖）
        /// </summary>
        public static void Write(string path, string content)
        {
            string dir = Path.GetDirectoryName(path);
            // A bare file name has an empty directory, so nothing is created and the file is
            // written relative to the current directory.
            if (dir != "" && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, content, Encoding.UTF8);
        }
    }
}
