/*
 * Stores user map and dashboard entries in TUserMap. It covers creation, edits, lookups and
 * deletion, plus single-column updates for layout, level, sharing, counter reset time and images.
 * Every method is static and builds a Hashtable of named values for DBSys.Execute or DBSys.Select.
 * Ids are GUID strings created on insert; callers then pass them back to address the row. The
 * three lookups share one column list, so their rows carry the same keys.
 */
using System;
using System.Collections;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 地图/看板条目 TUserMap 的数据访问
    /// </summary>
    public class DALMapItem
    {
        /// <summary>
        /// Column list shared by every select in this class, so rows from GetMapItemById,
        /// GetMapItemByType and GetAll have identical keys.
        /// </summary>
        private const string Fields = "id,UserID,MapID,Name,MapType,MapSize,MapString,Filter,Result,ResultTime,Image,ZIndex,ShareUser,UpdateStamp";

        /// <summary>
        /// 新增条目,返回新 id
        /// </summary>
        public static string Add(string UserId, string Name, string MapType, string MapString)
        {
            // An empty Filter is what distinguishes plain entries from those added through
            // AddFilter.
            return Insert(UserId, Name, MapType, MapString, "");
        }

        /// <summary>
        /// 新增过滤条目(实时/摄像头等),返回新 id
        /// </summary>
        public static string AddFilter(string UserId, string Name, string MapType, string MapString, string Filter)
        {
            return Insert(UserId, Name, MapType, MapString, Filter);
        }

        private static string Insert(string UserId, string Name, string MapType, string MapString, string Filter)
        {
            string sql = @"insert into TUserMap(id,UserID,Name,MapType,MapString,Filter,Result,ResultTime,ZIndex,ShareUser,UpdateStamp)
                           values(@id,@UserID,@Name,@MapType,@MapString,@Filter,@Result,@ResultTime,@ZIndex,@ShareUser,@UpdateStamp)";
            Hashtable hs = new Hashtable();
            // Generated here and inserted explicitly, so the method can return the id without
            // reading the row back.
            string id = Guid.NewGuid().ToString();
            hs["id"] = id;
            // UserId is converted with 0 as the fallback given to APExternal.ToInt.
            hs["UserID"] = APExternal.ToInt(UserId, 0);
            hs["Name"] = Name ?? "";
            hs["MapType"] = MapType ?? "";
            hs["MapString"] = MapString ?? "";
            hs["Filter"] = Filter ?? "";
            hs["Result"] = "";
            // New entries start with an empty Result, a ResultTime of now, ZIndex 1 and no share
            // users; MapID, MapSize and Image are not set by this insert.
            hs["ResultTime"] = DateTime.Now;
            hs["ZIndex"] = 1;
            hs["ShareUser"] = "";
            // UpdateStamp is the current local time's Ticks, a count of 100-nanosecond intervals,
            // stored as text; Edit refreshes it, but the single-column setters below leave it as
            // is.
            hs["UpdateStamp"] = DateTime.Now.Ticks.ToString();
            // An empty string signals that the insert failed; otherwise the generated id is
            // returned.
            return DBSys.Execute(sql, hs) ? id : "";
        }

        /// <summary>
        /// 修改条目名称/类型/配置
        /// </summary>
        public static bool Edit(string UserId, string id, string Name, string MapType, string MapString)
        {
            // Only name, type and map string change here; size, level, sharing and image each have
            // their own setter.
            string sql = "update TUserMap set Name=@Name,MapType=@MapType,MapString=@MapString,UpdateStamp=@UpdateStamp where id=@id";
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["Name"] = Name ?? "";
            hs["MapType"] = MapType ?? "";
            hs["MapString"] = MapString ?? "";
            hs["UpdateStamp"] = DateTime.Now.Ticks.ToString();
            return DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 按 id 取条目(0 或 1 行)
        /// </summary>
        public static ArrayList GetMapItemById(string id)
        {
            // Returns an ArrayList of Hashtable rows; DBSys.Select replaces a null result with an
            // empty list, so no match gives Count 0.
            string sql = "select " + Fields + " from TUserMap where id=@id";
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 按类型取条目
        /// </summary>
        public static ArrayList GetMapItemByType(string MapType)
        {
            // Rows come back in ascending ZIndex, so lower levels come first.
            string sql = "select " + Fields + " from TUserMap where MapType=@MapType order by ZIndex";
            Hashtable hs = new Hashtable();
            hs["MapType"] = MapType;
            return DBSys.Select(sql, hs);
        }

        /// <summary>
        /// 全部条目(启动加载)
        /// </summary>
        public static ArrayList GetAll()
        {
            // Passing null args sends the statement without parameters; rows are ordered by ZIndex
            // as in GetMapItemByType.
            return DBSys.Select("select " + Fields + " from TUserMap order by ZIndex", null);
        }

        /// <summary>
        /// 删除条目
        /// </summary>
        public static bool DeleteById(string id)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            return DBSys.Execute("delete from TUserMap where id=@id", hs);
        }

        /// <summary>
        /// 保存位置大小
        /// </summary>
        public static bool SetSize(string userid, string id, string MapSize)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["MapSize"] = MapSize ?? "";
            // MapSize is stored as the given string, and null becomes "".
            return DBSys.Execute("update TUserMap set MapSize=@MapSize where id=@id", hs);
        }

        /// <summary>
        /// 保存层级
        /// </summary>
        public static bool SetLayOutLevel(string userid, string id, int ZIndex)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["ZIndex"] = ZIndex;
            return DBSys.Execute("update TUserMap set ZIndex=@ZIndex where id=@id", hs);
        }

        /// <summary>
        /// 保存共享用户(逗号分隔的 UserID)
        /// </summary>
        public static bool ShareToOtherObj(string userid, string id, string ShareUser)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["ShareUser"] = ShareUser ?? "";
            // The given list replaces the previous one entirely; null clears it to "".
            return DBSys.Execute("update TUserMap set ShareUser=@ShareUser where id=@id", hs);
        }

        /// <summary>
        /// 计数清零的时间
        /// </summary>
        public static bool UpdateRefreshTime(string id, DateTime time)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["ResultTime"] = time;
            // Only ResultTime moves here; the Result column is not touched.
            return DBSys.Execute("update TUserMap set ResultTime=@ResultTime where id=@id", hs);
        }

        /// <summary>
        /// 保存图片(背景/轮播/报警图)
        /// </summary>
        public static bool SetImage(string id, string Image)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["Image"] = Image ?? "";
            return DBSys.Execute("update TUserMap set Image=@Image where id=@id", hs);
        }

        /// <summary>
        /// 图片为空时才写入
        /// </summary>
        public static bool SetImageWhereIsNull(string id, string Image)
        {
            Hashtable hs = new Hashtable();
            hs["id"] = id;
            hs["Image"] = Image ?? "";
            // The extra condition leaves any non-empty Image unchanged, so this only fills rows
            // that have no image yet.
            return DBSys.Execute("update TUserMap set Image=@Image where id=@id and (Image is null or Image='')", hs);
        }
    }
}
