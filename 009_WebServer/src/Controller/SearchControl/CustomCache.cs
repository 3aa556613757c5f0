using System.Collections.Generic;

namespace WebServer.Controller.SearchControl
{
    public class CustomCache
    {
        /// <summary>
        /// Process-wide and never expires; every caller shares it.
        /// </summary>
        static Dictionary<string, object> CustomCacheDictionary = new Dictionary<string, object>();
        /// <summary>
        /// 添加一个缓存
        /// </summary>
        /// <param name="key">缓存标记</param>
        /// <param name="oValue">缓存值</param>
        public static void Save(string key, object oValue)
        {
            // Dictionary.Add throws ArgumentException for an existing key, so check Exist first,
            // as GetData does.
            CustomCacheDictionary.Add(key,oValue);
        }
        /// <summary>
        /// 获取MenuCache记录的值
        /// </summary>
        /// <typeparam name="T">获取MenuCache记录的类型</typeparam>
        /// <param name="key">内存中标签</param>
        /// <returns></returns>
        public static T GetT<T>(string key)
        {
            // Throws KeyNotFoundException for a missing key, and InvalidCastException when the
            // stored object is not a T.
            return (T)CustomCacheDictionary[key];
        }
        /// <summary>
        /// 判断是否存在某个缓存
        /// </summary>
        /// <param name="key">内存中标签</param>
        /// <returns></returns>
        public static bool Exist(string key)
        {
            return CustomCacheDictionary.ContainsKey(key);
        }

        /// <summary>
        /// 判断缓存是否存在,如果不存在那么创建这个缓存
        /// </summary>
        /// <typeparam name="T">缓存的类型</typeparam>
        /// <param name="key">内存中的标签</param>
        /// <returns></returns>
        public static T GetData<T>(string key)
        {
            // The first call for a key stores and returns default(T), which is null for reference
            // types; later calls return the stored value.
            T obj = default(T);
            if (!Exist(key))
            {
                Save(key, obj);
            }
            else
            {
                obj = GetT<T>(key);
            }
            return obj;
        }

       
    }
}
