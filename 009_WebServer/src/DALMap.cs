/*
 * Stores map definitions in TMap, per-user map access flags in TMapAcs and alarm display settings
 * for map objects. A map row has both a text id, created as a GUID by InsertnNewMap, and a numeric
 * MapID. GetMapById and the edit methods key on id, while GetMapByMId, DeleteMap and the access
 * methods key on MapID. Access is four flags, EditAcs, DeleteAcs, LookAcs and ClearAcs, read
 * through GeUserAcsMap and written by InsertMapACS or UpdateMapACS.
 */
using System.Collections;
using System;
using System.Data;
using AcsSystem;

namespace WebServer
{
    public class DALMap
    {
        /// <summary>
        /// 新增地图实体
        /// </summary>
        /// <param name="row"></param>
        public static void InsertMapObj(Hashtable row)
        {
            // row must hold id, MapName and config; image and MapSize are set later by EditBGImage
            // and SetSize.
            string sql = "insert into TMap(id,MapName,config)  values(@id,@MapName,@config)";
            DBSys.Execute(sql, row);
        }

        /// <summary>
        /// 修改地图实体
        /// </summary>
        /// <param name="row"></param>
        public static void EditConfig(Hashtable row)
        {
            string sql = "update TMap set MapName=@MapName,config=@config where id=@id";
            DBSys.Execute(sql, row);
        }

        /// <summary>
        /// 更新背景表
        /// </summary>
        /// <param name="id"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string EditBGImage(string id, string filename)
        {
            string sql = "update TMap set image=@Photo where id=@id";
            Hashtable tbl = new Hashtable();
            tbl["Photo"] = filename;
            tbl["id"] = id;
            DBSys.Execute(sql, tbl);
            // filename is returned as given, whether or not a row with that id was updated.
            return filename;
        }

        /// <summary>
        /// 更新地图尺寸
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="id"></param>
        /// <param name="MapSize"></param>
        public static void SetSize(string userid, string id, string MapSize)
        {
            string sql = "update TMap set MapSize=@MapSize where id=@id";
            Hashtable tbl = new Hashtable();
            tbl["id"] = id;
            tbl["MapSize"] = MapSize;
            DBSys.Execute(sql, tbl);
        }

        public static Hashtable GetMapById(string id)
        {
            ArrayList list;
            string sql = "select MapID,MapName,Image,MapSize, Config,id  from TMap where 1=1";
            Hashtable tbl = new Hashtable();
            // An empty id drops the filter, so the first row of all maps is taken; a null id
            // throws from Equals.
            if (!id.Equals(""))
            {
                sql += " and id=@id";
                tbl["id"] = id;
            }

            list = DBSys.Select(sql, tbl);
            return DBUtil.GetFirstRec(list);
        }

        /// <summary>
        /// 根据地图ID取地图信息
        /// </summary>
        /// <param name="id">地图ID</param>
        /// <returns>hashtable</returns>
        public static Hashtable GetMapByMId(string id)
        {
            ArrayList list;
            string sql = "select MapID,MapName,Image,MapSize, Config,id  from TMap where 1=1";
            Hashtable tbl = new Hashtable();
            // Same as GetMapById but matches the numeric MapID column.
            if (!id.Equals(""))
            {
                sql += " and MapID=@MapID";
                tbl["MapID"] = id;
            }

            list = DBSys.Select(sql, tbl);
            return DBUtil.GetFirstRec(list);
        }

        /// <summary>
        /// 报警事件显示框体战略信息保存
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="id"></param>
        /// <param name="index"></param>
        /// <param name="img"></param>
        public static void SaveUserMapAlarm(string userid, string id, string index, string img)
        {
            // Deleting before adding replaces the entry for this id and index instead of
            // duplicating it.
            DALMapItemSub.DeleteDoorById(id, index);
            DALMapItemSub.AddDoor(id, index, img);
            DALMapItem.SetImageWhereIsNull(id, img);
        }

        /// <summary>
        /// 报警事件显示框体战略信息保存
        /// </summary>
        /// <param name="obj"></param>
        public static void SaveMapAlarm(string[] obj)
        {
            string sql = "delete from TMapCountTemp where MapObjID=@MapObjID and DoorID=@DoorID";
            Hashtable tbl = new Hashtable();
            // obj needs at least four elements: index 1 is the map object id, 2 the door and 3 the
            // field, while index 0 is not read. Deleting first keeps one TMapCountTemp row per map
            // object and door.
            tbl["MapObjID"] = obj[1];
            tbl["DoorID"] = obj[2];
            DBSys.Execute(sql, tbl);

            sql = "insert TMapCountTemp(MapObjID,EventStamp,Field,Name,DoorID,SysTime)values(@MapObjID,@EventStamp,@Field,@Name,@DoorID,@SysTime)";
            tbl = new Hashtable();
            tbl["MapObjID"] = obj[1];
            tbl["EventStamp"] = obj[1];
            tbl["SysTime"] =DateTime.Now;
            tbl["Field"] = obj[3];
            tbl["DoorID"] = obj[2];
            tbl["Name"] = "";
            DBSys.Execute(sql, tbl);

            // The encoded table with an empty AfterImg entry is written only where the TUsermap
            // row has no image yet, so an existing image is kept.
            sql = "update TUsermap set Image=@Image where id=@id and Image is null";
            tbl = new Hashtable();
            tbl["AfterImg"] = "";
            string Image = APExternal.Encode(tbl);
            tbl = new Hashtable();
            tbl["id"] = obj[1];
            tbl["Image"] = Image;
            DBSys.Execute(sql, tbl);
        }

        /// <summary>
        /// 获取地图ID列表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetMapIDList()
        {
            string sql = "SELECT MapID as id, MapName as name FROM TMap";
            DataTable dt = DBSys.QueryDataTable(sql);
            return dt;
        }

        /// <summary>
        /// 新增地图
        /// </summary>
        /// <param name="mapName"></param>
        /// <returns></returns>
        public static bool InsertnNewMap(string mapName)
        {
            // Empty or null names return false. Otherwise the map gets a new GUID id, a default
            // config and a 1366x768 MapSize at the origin, stored as JSON text.
            if (string.IsNullOrEmpty(mapName))
            {
                return false;
            }
            Hashtable ht = new Hashtable();
            ht["id"] = Guid.NewGuid().ToString();
            ht["MapName"] = mapName;
            ht["config"] ="{\"ShowBox\":\"true\",\"BoxLine\":\"1\",\"BoxColor\":\"green\",\"Show\":\"true\",\"background\":\"gray\"}";
            ht["MapSize"] ="{\"left\":\"0px\",\"top\":\"0px\",\"width\":\"1366px\",\"height\":\"768px\"}";
            string sql = "insert into TMap(id,MapName,config,MapSize)  values(@id,@MapName,@config,@MapSize)";
            return DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// 删除地图
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool DeleteMap(int id)
        {
            // Non-positive ids return false without touching the database. The same value is bound
            // to both MapID and UserID, so the batch removes the TMap row and every TUserMap row
            // whose UserID equals that number.
            if (id <= 0)
            {
                return false;
            }
            Hashtable ht = new Hashtable();
            ht["MapID"] = id;
            ht["UserID"] = id;

            string sql = "DELETE FROM TMap WHERE MapID=@MapID DELETE FROM TUserMap WHERE UserID=@UserID";
            bool result = DBSys.Execute(sql, ht);
            if (result)
            {
                // Access rows are removed only after the first batch succeeds; a failure here is
                // only logged, and the method still returns the first result.
                string sql2 = "Delete FROM TMapAcs where MapID=" + id;
                bool result2 = DBSys.Execute(sql2, ht);
                if (!result2)
                {
                    NorleVo.SQLLog.SetLog("删除相关的地图id权限时出错，地图id：" + id);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取所有的人员列表信息返回
        /// </summary>
        /// <returns></returns>
        public static ArrayList GetTUser()
        {
            // Lists every user except UserID 1.
            string sql = "select UserID,UserName from tuser where UserID!=1";

            ArrayList list = DBSys.Select(sql, null);
    
            return list;      
        }

        /// <summary>
        /// 查询某个用户对某张地图是否同意访问
        /// </summary>
        /// <param name="mapid"></param>
        /// <param name="USERID"></param>
        /// <returns></returns>
        public static Hashtable GeUserAcsMap(string mapid, string USERID, string UserName)
        {
            string sql = "select ID, UserName, UserID,MapID,EditAcs,DeleteAcs,LookAcs,ClearAcs from TMapAcs WHERE MAPID=@MapID AND UserID=@UserID";
            Hashtable ht = new Hashtable();
            ht["MapID"] = mapid;
            ht["UserID"] = USERID;

            ArrayList list = DBSys.Select(sql, ht);
            // With no row, a default record is built with all four flags 0 for this user and map.
            // Exactly one row is returned as is, and more than one gives an empty Hashtable.
            if (list.Count == 0)
            {
                Hashtable uHashtable = new Hashtable();
                uHashtable["UserName"] = UserName;
                uHashtable["UserID"] = USERID;
                uHashtable["MapID"] = mapid;
                uHashtable["EditAcs"] = 0;
                uHashtable["DeleteAcs"] = 0;
                uHashtable["LookAcs"] = 0;
                uHashtable["ClearAcs"] = 0;
                return uHashtable;
            }
            else if (list.Count == 1)
            {
                return list[0] as Hashtable;
            }
            else
                return new Hashtable();
        }

        /// <summary>
        /// 将DefaulMapID 更新到数据表中
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool UpdateUserDefaultMapID(string userID, int id)
        {
            // Ids of zero or less return false; the id is stored as text.
            if (id <= 0)
            {
                return false;
            }
            Hashtable ht = new Hashtable();
            ht["UserID"] = userID;
            ht["DefaultMapID"] = id.ToString();

            string sql = "UPDATE TUser SET DefaultMapID = @DefaultMapID WHERE UserID=@UserID";
            return DBSys.Execute(sql, ht);
        }


        /// <summary>
        /// 更新用户对地图的访问权限
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool UpdateMapACS(Hashtable hs)
        {
            // hs must carry ID and every column in the statement; the row is chosen by ID alone,
            // so UserID and MapID are rewritten too.
            string sql = @"update TMapAcs set UserID=@UserID,UserName=@UserName,MapID=@MapID,
                           EditAcs=@EditAcs,DeleteAcs=@DeleteAcs,LookAcs=@LookAcs,ClearAcs=@ClearAcs where ID=@ID
";
            return DBSys.Execute(sql, hs);
        }

        /// <summary>
        /// 插入用户对地图的访问权限
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool InsertMapACS(Hashtable hs)
        {
            string sql = @"insert into TMapAcs (UserID,UserName,MapID,EditAcs,DeleteAcs,LookAcs,ClearAcs) values 
                           (@UserID,@UserName,@MapID,@EditAcs,@DeleteAcs,@LookAcs,@ClearAcs)
";
            return DBSys.Execute(sql, hs);
        }


        /// <summary>
        /// 根据userid获取拥有查看的地图访问权限
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ArrayList GetMapAcsByUserID(string id)
        {
            // Only maps the user may view, in MapID order.
            string sql = "select * from TMapAcs where  LookAcs=1 and UserID=@UserID order by MapID";
            Hashtable ht = new Hashtable();
            ht["UserID"] = id;
            return DBSys.Select(sql, ht);
        }
        /// <summary>
        /// 根据userid获取用户名
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ArrayList GetUserNameByUserID(string id)
        {
            string sql = "select UserName from TUser where UserID=@UserID";
            Hashtable ht = new Hashtable();
            ht["UserID"] = id;
            return DBSys.Select(sql, ht);
        }

        /// <summary>
        /// 根据用户id和地图id确定链接表中的记录，所以这个方法单独验证
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mid"></param>
        /// <returns></returns>
        public static ArrayList GetMapAcsByUser(string id,string mid)
        {
            string sql = "select * from TMapAcs where UserID=@UserID and mapid=@MapID";
            Hashtable ht = new Hashtable();
            ht["UserID"] = id;
            ht["MapID"] = mid;
            return DBSys.Select(sql, ht);
        }

        public static DataTable GetArrEventList()
        {
            // Joins map objects of type EventList or EmpInOutList with their TMapCountTemp
            // settings and keeps only settings that have a css value, so an object without such
            // settings is left out.
            string sql = "SELECT tm.id, tm.MapType, tm.MapSize, tm.MapString, tm.Filter, tm.Result,tm.ResultTime, tct.[Name], tct.css, tct.Field, tct.[Format] FROM(SELECT * FROM TUserMap WHERE MapType = 'EventList' or MapType='EmpInOutList')tm JOIN TMapCountTemp tct ON tm.id = tct.MapObjID WHERE tct.css IS NOT NULL";
            DataTable dt = DBSys.QueryDataTable(sql);
            return dt;
        }
    }

}
