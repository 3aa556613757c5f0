namespace MvcWeiXinAcs
{
    /// <summary>
    /// INI 文件读取（WeiXin 项目的写法：先 new IniFile(路径)，再用静态 Read 读取该文件），读取交给 TALSATOR.IniHandle
    /// </summary>
    public class IniFile
    {
        private static TALSATOR.IniHandle current;

        public IniFile(string path)
        {
            current = new TALSATOR.IniHandle(path);
        }

        /// <summary>
        /// 从最近打开的 INI 文件读取键值，没有返回 ""
        /// </summary>
        public static string Read(string section, string key)
        {
            return current == null ? "" : current.IniReadValue(section, key);
        }
    }
}
