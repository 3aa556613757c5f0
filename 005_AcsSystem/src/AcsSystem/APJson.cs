/*
 * Converts between JSON text and loosely typed Hashtable/ArrayList trees, and wraps Json.NET for
 * typed models with one shared settings object. Decode parses with JToken, and ToObject walks the
 * tree recursively, turning objects into Hashtable, arrays into ArrayList and scalars into plain
 * CLR values. Encode, ModelToJson and JsonToModel serialize with the same date format, so dates
 * come out as yyyy-MM-dd HH:mm:ss strings. The model methods and ConvertJsonString swallow
 * failures and return a fallback, while Encode and Decode let exceptions through.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;

namespace AcsSystem
{
    /// <summary>
    /// JSON 转换：对象为 Hashtable，数组为 ArrayList
    /// </summary>
    public class APJson
    {
        /// <summary>
        /// Reference loops are skipped instead of throwing when an object graph is serialized.
        /// </summary>
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-dd HH:mm:ss",
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// 对象转JSON
        /// </summary>
        public static string Encode(object obj)
        {
            if (obj is string) return (string)obj;  // 字符串原样返回（原JSON库如此，调用方把结果当作ID列表用）
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// JSON转 Hashtable/ArrayList
        /// </summary>
        public static object Decode(string json)
        {
            // Null or empty input gives null; malformed JSON throws from JToken.Parse.
            if (string.IsNullOrEmpty(json))
                return null;
            return ToObject(JToken.Parse(json));
        }

        static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable ht = new Hashtable();
                    foreach (JProperty p in ((JObject)token).Properties())
                        ht[p.Name] = ToObject(p.Value);
                    return ht;
                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken t in (JArray)token)
                        list.Add(ToObject(t));
                    return list;
                case JTokenType.Integer:
                    long l = token.Value<long>();
                    // Example: 42 becomes an int, while 3000000000 exceeds int.MaxValue and stays
                    // a long.
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case JTokenType.Date:
                    // Json.NET reads date-like strings as dates, so they are turned back into
                    // strings in the shared format instead of being returned as DateTime.
                    return token.Value<DateTime>().ToString("yyyy-MM-dd HH:mm:ss");
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    // Remaining scalars, such as strings, floats and booleans, return their
                    // underlying value.
                    return ((JValue)token).Value;
            }
        }

        /// <summary>
        /// 格式化JSON字符串
        /// </summary>
        public static string ConvertJsonString(string str)
        {
            try
            {
                return JToken.Parse(str).ToString(Formatting.Indented);
            }
            catch
            {
                // Text that is not valid JSON is returned unchanged.
                return str;
            }
        }

        /// <summary>
        /// 传入Model类型与Json类型，返回对象，支持json转集合
        /// </summary>
        public static T JsonToModel<T>(T t, string Json)
        {
            // The t argument only selects T; its value is not used.
            return JsonToModel<T>(Json);
        }

        public static T JsonToModel<T>(string Json)
        {
            try
            {
                // Hashtable and ArrayList go through Decode, so nested values keep the same loose
                // types. A shape mismatch, such as an array requested as Hashtable, throws on the
                // cast and yields default(T).
                if (typeof(T) == typeof(Hashtable) || typeof(T) == typeof(ArrayList))
                    return (T)Decode(Json);
                return JsonConvert.DeserializeObject<T>(Json, settings);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// return a json from model
        /// </summary>
        public static string ModelToJson(object o)
        {
            try
            {
                return JsonConvert.SerializeObject(o, settings);
            }
            catch
            {
                // A serialization failure gives an empty string rather than an exception.
                return "";
            }
        }
    }
}
