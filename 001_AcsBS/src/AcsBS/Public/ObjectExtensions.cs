namespace AcsBS
{
    /// <summary>
    /// 常用转换的扩展方法(同 APExternal)
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>对象 → JSON</summary>
        public static string Encode(this object o)
        {
            return APExternal.Encode(o);
        }
        /// <summary>JSON → 对象(Hashtable/ArrayList)</summary>
        public static object Decode(this string s)
        {
            return APExternal.Decode(s);
        }
        /// <summary>转 int, 失败取 def</summary>
        public static int ToInt(this object o, int def)
        {
            return APExternal.ToInt(o, def);
        }
    }
}
