using AcsSystem;
using Newtonsoft.Json;
using System;

namespace UploadEvent
{
    /// <summary>
    /// 数据上传用的 JSON 转换（对象为 Hashtable，数组为 ArrayList），交给 AcsSystem.APJson
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// 对象转JSON
        /// </summary>
        public static string Encode(object o)
        {
            return APJson.Encode(o);
        }

        /// <summary>
        /// JSON 转 Hashtable/ArrayList，无法解析时为 null
        /// </summary>
        public static object Decode(string json)
        {
            try
            {
                return APJson.Decode(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// JSON 转指定类型的对象，无法解析时为 null
        /// </summary>
        public static object Decode(string json, Type type)
        {
            try
            {
                return JsonConvert.DeserializeObject(json, type);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// JSON 转模型，失败时为 default(T)
        /// </summary>
        public static T JsonToModel<T>(string json)
        {
            return APJson.JsonToModel<T>(json);
        }

        /// <summary>
        /// JSON 转模型（t 只用于推断类型），失败时为 default(T)
        /// </summary>
        public static T JsonToModel<T>(T t, string json)
        {
            return APJson.JsonToModel<T>(json);
        }

        /// <summary>
        /// 模型转JSON
        /// </summary>
        public static string ModelToJson(object o)
        {
            return APJson.ModelToJson(o);
        }
    }
}
