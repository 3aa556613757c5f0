/*
 * A static helper facade for the web layer. Most members forward to one shared APSystem instance
 * for XSS-filtered string conversion, JSON encoding and type coercion. The rest are implemented
 * here: JSON serialization through JavaScriptSerializer, day-start, day-end and date-range
 * formatting with the AcsTime formats, and small dictionary helpers. Public static fields hold
 * UI-wide settings: the view root currLan and the customized UI folder paths that
 * LoadCustomizedUiPath fills from the CustomizedUi configuration; until that method runs, those
 * paths are empty strings. The locally written converters swallow exceptions and return an empty
 * string, default(T) or today's date instead of throwing.
 */
using AcsSystem;
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;

namespace AcsBS
{
    public class APExternal
    {
        /// <summary>
        /// 系统通用处理类
        /// </summary>
        public static APSystem APSystem = new APSystem();

        /// <summary>
        /// 当前语言
        /// </summary>
        public static string currLan = "~/zh-CN/Views/";
        public static string IsESD = "";
        /// <summary>
        /// Folder prefix such as Customized/3/ for the customized UI; LoadCustomizedUiPath assigns
        /// it for any index except 2, and empties it for index 0 or on error.
        /// </summary>
        public static string CustomizedUiPath = "";
        /// <summary>
        /// Single-slot array whose element gets the prefix only when the configured index is 2;
        /// every load first resets that element to empty.
        /// </summary>
        public static string[] CustomizedUiPath1 = new string[1];
        /// <summary>
        /// Routes the configured Index: 0 clears CustomizedUiPath, 2 fills only
        /// CustomizedUiPath1[0] with Customized/2/, and any other value, e.g. 5, sets
        /// CustomizedUiPath to Customized/5/. Index 2 leaves CustomizedUiPath at whatever it held
        /// before.
        /// </summary>
        public static void LoadCustomizedUiPath()
        {
            CustomizedUiPath1[0] = "";
            try
            {
                
                // The cast throws InvalidCastException if CustomizedUi is not an APConfigBase;
                // that failure, or any failure in GetData, lands in the catch.
                Hashtable _list = ((APConfigBase)GlobalAPConfig.CustomizedUi).GetData();
                // A missing or non-numeric Index falls back to ToInt's default of 0, which takes
                // the clearing branch.
                int Index = ToInt(_list["Index"]);
                if (Index == 0)
                {
                    CustomizedUiPath = "";
                }
                else if (Index == 2)
                {
                    CustomizedUiPath1[0] = "Customized/" + Index.ToString() + "/";
                }
                else
                {
                    CustomizedUiPath = "Customized/" + Index.ToString() + "/";
                }
                
            }
            catch
            {
                // On any failure only CustomizedUiPath is cleared; CustomizedUiPath1[0] already
                // holds the empty value set at the start of the method.
                CustomizedUiPath = "";
            }
        }
        /// <summary>
        /// 把对象转换成Json格式
        /// </summary>
        /// <param name="o">对象</param>
        /// <returns>Json格式字符串</returns>
        public static string ModelToJson(object o)
        {
            // Serializer exceptions, for example circular references or output longer than the
            // default MaxJsonLength, are swallowed and surface as an empty string rather than an
            // exception.
            try
            {
                return new JavaScriptSerializer().Serialize(o);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 把Json格式字符串转换成对象
        /// </summary>
        /// <param name="Json">JSON字符串</param>
        /// <returns>对象</returns>
        public static T JsonToModel<T>(string Json)
        {
            try
            {
                // MaxJsonLength is raised to Int32.MaxValue so very large payloads deserialize
                // instead of hitting the serializer's default length limit, which ModelToJson
                // still keeps.
                JavaScriptSerializer jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue };
                T t = jss.Deserialize<T>(Json);
                return t;
            }
            catch
            {
                // Malformed JSON or a type mismatch returns default(T): null for reference types
                // and 0 or false for value types, so a value-type result cannot signal failure.
                return default(T);
            }
        }




        /// <summary>
        /// 将对象进行XSS过滤并转换为字符串
        /// </summary>
        /// <param name="o">要转换的值</param> 
        public static string ObjToStr(object o)
        {
            return APSystem.ObjToStr(o);
        }
        /// <summary>
        /// 将值进行XSS过滤并转换为字符串
        /// </summary>
        /// <param name="o">要转换的值</param>
        /// <param name="def">空值时默认为</param>       
        public static string ToString(object o, string def="")
        {
            return APSystem.ToString(o, def);
        }

        public static DataTable LinqDataToDataTable(EnumerableRowCollection<DataRow> rows, DataTable data)
        {
            return APSystem.LinqDataToDataTable(rows, data);
        }



        /// <summary>
        /// 转换为JSON格式字符串
        /// </summary>
        /// <param name="o">转换变量</param>
        public static string Encode(object o)
        {
            return APSystem.Encode(o);
        }
        /// <summary>
        /// 还原JSON格式字符串
        /// </summary>
        /// <param name="o">字符串</param>
        public static object Decode(string o)
        {
            return APSystem.Decode(o);
        }



        /// <summary>
        /// 将值转换为ArrayList
        /// </summary>
        /// <param name="o">要转换的值</param>  
        public static ArrayList ToArrayList(object o)
        {
            return APSystem.ToArrayList(o);
        }

        public static Hashtable ToHashtable(object o)
        {
            return APSystem.ToHashtable(o);
        }
        
        /// <summary>
        /// 将值转换为int型
        /// </summary>
        /// <param name="o">要转换的值</param>
        /// <param name="def">默认值，当要转换的值为NULL或无法转换时返回默认值</param>
        public static int ToInt(object o, int def = 0)
        {
            return APSystem.ToInt(o, def);
        }
        /// <summary>
        /// True or False
        /// 只認了整數,0為false,>0為true
        /// 字串能解出數字者亦可
        /// 其它格式轉出來一律為false
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static bool ToBoolean(object o)
        {
            return APSystem.ToBoolean(o);
        }
        /// <summary>
        /// True or False
        /// 只認了整數,0為false,>0為true
        /// 字串能解出數字者亦可
        /// 其它格式轉出來一律為false
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static int ToBooleanValueInt(object o)
        {
            return APSystem.ToBooleanValueInt(o);
        }
        
        public static List<Hashtable> DataTableToListHashtable(DataTable o)
        {
            return APSystem.DataTableToListHashtable(o);
        }
        public static ArrayList DataTableToListHashtable2(DataTable o)
        {
            return APSystem.DataTableToListHashtable2(o);
        }


        /// <summary>
        /// 將指定的值轉換為 System.DateTime。
        /// </summary>
        /// <param name="o">要轉換成DateTime的值。</param>
        /// <param name="def">預設值</param>
        public static DateTime ToDate(object o, DateTime def)
        {
            return APSystem.ToDate(o, def);
        }


        /// <summary>
        /// 获取当天的开始时间
        /// </summary>
        /// <param name="o">要转换成DateTime的值。（空为现在）</param>
        public static string DateOneDayStartToString(object o = null)
        {
            // Null, blank or unparseable input all fall back to today; a parsed value keeps only
            // its date part, formatted with AcsTime.TimeShortFormat followed by a literal midnight
            // time.
            if (o == null)
            {
                DateTime d1 = DateTime.Now;
                return d1.ToString(AcsTime.TimeShortFormat + " 00:00:00");
            }
            try
            {
                string s = o.ToString();
                if (s.Trim()=="")
                {
                    DateTime d1 = DateTime.Now;
                    return d1.ToString(AcsTime.TimeShortFormat + " 00:00:00");
                }
                // DateTime.Parse uses the current culture, so which input forms are accepted
                // depends on the server's culture settings.
                DateTime d = DateTime.Parse(s);
                return d.ToString(AcsTime.TimeShortFormat + " 00:00:00");
            }
            catch
            {
                DateTime d1 = DateTime.Now;
                return d1.ToString(AcsTime.TimeShortFormat + " 00:00:00");
            }
        }


        /// <summary>
        /// 获取当天的结束时间
        /// </summary>
        /// <param name="o">要转换成DateTime的值。（空为现在）</param>
        public static string DateOneDayEndToString(object o = null)
        {
            // Uses the same fallbacks as DateOneDayStartToString, but the time part is 23:59:59
            // instead of midnight.
            if (o == null)
            {
                DateTime d1 = DateTime.Now;
                return d1.ToString(AcsTime.TimeShortFormat + " 23:59:59");
            }
            try
            {
                string s = o.ToString();
                if (s.Trim() == "")
                {
                    DateTime d1 = DateTime.Now;
                    return d1.ToString(AcsTime.TimeShortFormat + " 23:59:59");
                }
                DateTime d = DateTime.Parse(s);
                // A successfully parsed date is formatted with the literal yyyy-MM-dd pattern
                // rather than AcsTime.TimeShortFormat.
                return d.ToString("yyyy-MM-dd 23:59:59");
            }
            catch
            {
                DateTime d1 = DateTime.Now;
                return d1.ToString(AcsTime.TimeShortFormat + " 23:59:59");
            }
        }




        /// <summary>
        /// 定义DateTime格式
        /// </summary>
        /// <param name="o">要转换成DateTime的值。（空为null）</param>
        /// <param name="form">格式（空为<see cref="AcsTime.TimeLongFormat"/>）</param>
        public static string DateToString(object o,string form="")
        {
            // An empty form selects AcsTime.TimeLongFormat; null, blank or unparseable input
            // yields an empty string rather than a default date.
            if (form == "")
            {
                form = AcsTime.TimeLongFormat;
            }
            if(o==null)
            {
                return "";
            }
            try
            {
                string s = o.ToString();
                if(s.Trim()=="")
                {
                    return "";
                }

                DateTime d = DateTime.Parse(s);
                return d.ToString(form);
            }
            catch
            {
                return "";
            }
        }

        public static List<string> GetDatesBetween(DateTime startDate, DateTime endDate)
        {
            List<string> list = new List<string>();

            // Only the date parts are compared, so times of day are ignored and both ends are
            // included: a start at 23:00 and an end at 01:00 the next day give two entries, and a
            // start after the end gives an empty list.
            for (DateTime date = startDate.Date; date <= endDate.Date; date = date.AddDays(1))
            {
                list.Add(date.ToString(AcsTime.TimeShortFormat));
            }

            return list;
        }

        /// <summary>
        /// 取Dictionary中的值
        /// </summary>
        /// <param name="dic">Dictionary</param>
        /// <param name="name">值对应的名称</param>
        public static string GetDicValue(Dictionary<string, string> dic, string name)
        {
            // A missing key returns an empty string; a null dictionary throws
            // NullReferenceException, and a null name throws ArgumentNullException.
            if (dic.ContainsKey(name))
            {
                return dic[name];
            }
            return "";
        }

        public static Hashtable GetHeader(string header, string field, string value="")
        {
            // Builds a table with the three fixed keys header, field and value from the arguments;
            // value defaults to an empty string.
            Hashtable _list = new Hashtable()
            {
                { "header", header },
                { "field", field },
                { "value", value }
            };
            return _list;
        }
    }
}
