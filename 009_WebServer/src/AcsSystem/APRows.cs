/*
 * Normalizes what save and delete calls receive. ToRows turns null, a row list, one Hashtable or
 * JSON text into an ArrayList of rows. IsRemoved reads a row's _state. ToIds extracts id strings
 * from an id list, a JSON array or comma-separated text.
 */
using System.Collections;
using WebServer;

namespace AcsSystem
{
    /// <summary>
    /// 保存接口收到的数据（JSON串、单行 Hashtable 或行列表）统一成行列表
    /// </summary>
    internal static class APRows
    {
        public static ArrayList ToRows(object data)
        {
            if (data == null) return new ArrayList();
            // An ArrayList is returned as the same instance, not a copy.
            if (data is ArrayList) return (ArrayList)data;
            if (data is Hashtable) return new ArrayList { data };
            // Any other input is turned into text and decoded as JSON. A JSON value that is
            // neither an array nor an object yields an empty list.
            object o = APExternal.Decode(APExternal.ToString(data, ""));
            if (o is ArrayList) return (ArrayList)o;
            if (o is Hashtable) return new ArrayList { o };
            return new ArrayList();
        }

        /// <summary>
        /// 行的编辑状态：removed/deleted 为删除
        /// </summary>
        public static bool IsRemoved(Hashtable row)
        {
            string state = APExternal.ToString(row["_state"], "").ToLower();
            return state == "removed" || state == "deleted" || state == "remove";
        }

        /// <summary>
        /// "1,2,3" / ArrayList / 单个 id → id 列表
        /// </summary>
        public static ArrayList ToIds(object ids, string field)
        {
            ArrayList ret = new ArrayList();
            if (ids == null) return ret;
            // Lists, and text starting with '[', go through ToRows. Each element gives its field
            // value, falling back to id, or else its own text, so [{"JobID":5},7] gives 5 and 7.
            if (ids is ArrayList || (ids is string && ((string)ids).TrimStart().StartsWith("[")))
            {
                foreach (object o in ToRows(ids))
                {
                    Hashtable h = o as Hashtable;
                    string id = h != null ? APExternal.ToString(h[field] ?? h["id"], "") : APExternal.ToString(o, "");
                    if (id != "") ret.Add(id);
                }
                return ret;
            }
            // Anything else is split on commas, with spaces trimmed and blanks dropped, so "1,
            // 2,,3" gives 1, 2 and 3.
            foreach (string s in APExternal.ToString(ids, "").Split(','))
            {
                if (s.Trim() != "") ret.Add(s.Trim());
            }
            return ret;
        }
    }
}
