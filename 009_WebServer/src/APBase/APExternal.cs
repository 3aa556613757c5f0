namespace APBase
{
    /// <summary>
    /// HttpCard 文件以 APBase.APExternal 调用的转换，交给 WebServer.APExternal
    /// </summary>
    public static class APExternal
    {
        /// <summary>转字符串，空值为 def</summary>
        public static string ToString(object o, string def = "")
        {
            return WebServer.APExternal.ToString(o, def);
        }

        /// <summary>转 int，无法转换为 def</summary>
        public static int ToInt(object o, int def = 0)
        {
            return WebServer.APExternal.ToInt(o, def);
        }

        /// <summary>转 double，无法转换为 def</summary>
        public static double ToDouble(object o, double def = 0)
        {
            return WebServer.APExternal.ToDouble(o, def);
        }
    }
}
