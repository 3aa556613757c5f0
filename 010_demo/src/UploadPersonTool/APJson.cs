/*
 * Converts between JSON text and objects with JavaScriptSerializer through three independent
 * static helpers that share no state. Errors never propagate: a failed deserialize returns
 * default(T), and a failed serialize returns an empty string.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using System;
using System.Web.Script.Serialization;

namespace UploadPersonTool
{
    public class APJson
    {
        #region JSON转对象
        /// <summary>
        /// 传入Model类型与Json类型，返回对象，支持json转集合
        /// </summary>
        public static T JsonToModel<T>(T t, string Json)
        {
            // The t argument is used only to let the compiler infer T, so JsonToModel(new
            // List<Foo>(), text) returns a List<Foo>.
            try
            {
                var json = new JavaScriptSerializer();
                // Setting int.MaxValue lifts the serializer's default length cap, so long payloads
                // don't throw.
                json.MaxJsonLength = int.MaxValue;
                T jsonToT = json.Deserialize<T>(Json);
                return jsonToT;
            }
            catch
            {
                return default(T);
            }
        }

        public static T JsonToModel<T>(string Json)
        {
            try
            {
                var json = new JavaScriptSerializer();                                                          
                json.MaxJsonLength = int.MaxValue;
                T json2T = json.Deserialize<T>(Json);
                return json2T;
            }
            catch (Exception ex)
            {

                // Malformed input also ends here, so a caller can't tell it apart from a JSON
                // null.
                return default(T);
            }
        }
        
        #endregion

        #region Model转Json
        /// <summary>
        /// return a json from model
        /// </summary>
        public static string ModelToJson(object o)
        {
            try
            {
                return new JavaScriptSerializer().Serialize(o);
            }
            catch (Exception ex)
            {
                // Callers get an empty string instead of an exception and should check for it.
                return "";
            }
        }
        #endregion


    }
}
