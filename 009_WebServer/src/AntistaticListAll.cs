/*
 * Takes the table from GetAntistaticListAll, rewrites large reading values as text in place, and
 * returns the same Hashtable.
 */
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace WebServer
{
    /// <summary>
    /// 防静电手环在线实时监控
    /// </summary>
    public class AntistaticListAll : AntistaticListBase
    {
        /// <summary>
        /// 获取防静电手环在线实时监控数据
        /// </summary>
        /// <param name="param">搜索参数</param>
        /// <returns>数据集</returns>
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            Hashtable result = GetAntistaticListAll(param);
            // dt is null if the "data" entry is missing or is not a DataTable; AsEnumerable then
            // throws into the catch, and the result is returned unchanged.
            DataTable dt = result["data"] as DataTable;
            
            // An exception from unparsable text or from a column that rejects the text ends the
            // pass; rows already changed keep their changes.
            try
            {
                
                dt.AsEnumerable().ToList().ForEach(t =>
                {
                    // Values above 2000 become the text ">2000": 2500 becomes ">2000", while 2000
                    // itself is kept as it was.
                    t["Hand"] = float.Parse(APExternal.ToString(t["Hand"],"0")) > 2000 ? ">2000" : t["Hand"];
                    t["DHand"] = float.Parse(APExternal.ToString(t["DHand"], "0")) > 2000 ? ">2000" : t["DHand"];
                    t["LeftShoes"] = float.Parse(APExternal.ToString(t["LeftShoes"], "0")) > 2000 ? ">2000" : t["LeftShoes"];
                    t["RightShoes"] = float.Parse(APExternal.ToString(t["RightShoes"], "0")) > 2000 ? ">2000" : t["RightShoes"];
                }
                                            );

            }
            catch (Exception ex)
            {
            }
            return result;
        }
    }
}
