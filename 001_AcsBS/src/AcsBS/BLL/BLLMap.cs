/*
 * Business layer for map schemes and per-user map permissions. It forwards to DALMap and turns the
 * DAL's bool results into 1 or 0 for callers. Every permission save goes through SaveAcs. SaveAcs
 * normalizes a row, then updates the existing record for that user and map, or inserts a new one
 * if none exists. Both SaveDefaultLookAcsMap and SaveUserMapAcs use it.
 */
using System.Collections;
using WebServer;

namespace AcsBS.BLL
{
    /// <summary>
    /// 地图方案与用户地图权限(TMap/TMapAcs) → DALMap
    /// </summary>
    public static class BLLMap
    {
        /// <summary>用户有查看权的地图</summary>
        public static ArrayList GetMapAcsByUserID(string userID)
        {
            return DALMap.GetMapAcsByUserID(userID);
        }

        /// <summary>设用户默认地图: 成功 1, 否则 0</summary>
        public static int UpdateUserDefaultMapID(string userID, string mapID)
        {
            // The map id arrives as text and is converted to int, and the DAL's bool is returned
            // as 1 or 0.
            return DALMap.UpdateUserDefaultMapID(userID, APExternal.ToInt(mapID)) ? 1 : 0;
        }

        /// <summary>给用户某地图的查看权(已有则置 LookAcs=1)</summary>
        public static void SaveDefaultLookAcsMap(string userID, string mapID)
        {
            string userName = "";
            // The user name is looked up only to fill the permission row; if the user is not
            // found, it stays empty.
            ArrayList names = DALMap.GetUserNameByUserID(userID);
            if (names.Count > 0)
                userName = APExternal.ToString(((Hashtable)names[0])["UserName"], "");
            // Only LookAcs is set on the row that GeUserAcsMap returns. Its other flags are passed
            // to SaveAcs as they are.
            Hashtable acs = DALMap.GeUserAcsMap(mapID, userID, userName);
            acs["LookAcs"] = 1;
            SaveAcs(acs);
        }

        /// <summary>地图方案列表 JSON [{id,name}]</summary>
        public static string GetMapIDList()
        {
            return APExternal.Encode(DALMap.GetMapIDList());
        }

        /// <summary>新增地图: 成功 1, 否则 0</summary>
        public static int InsertnNewMap(string mapName)
        {
            return DALMap.InsertnNewMap(mapName) ? 1 : 0;
        }

        /// <summary>删除地图: 成功 1, 否则 0</summary>
        public static int DeleteMap(string id)
        {
            return DALMap.DeleteMap(APExternal.ToInt(id)) ? 1 : 0;
        }

        /// <summary>
        /// 各用户(管理员除外)对地图 mapID 的权限 [{ID,UserID,UserName,MapID,EditAcs,DeleteAcs,LookAcs,ClearAcs}]
        /// </summary>
        public static ArrayList GetTUser(string mapID)
        {
            ArrayList ret = new ArrayList();
            // Builds one permission row per user returned by DALMap.GetTUser, each for the given
            // map.
            foreach (Hashtable user in DALMap.GetTUser())
                ret.Add(DALMap.GeUserAcsMap(mapID, APExternal.ToString(user["UserID"], ""), APExternal.ToString(user["UserName"], "")));
            return ret;
        }

        /// <summary>
        /// 保存地图权限: JSON 数组(或单个对象) {ID?,UserID,UserName,MapID,EditAcs,DeleteAcs,LookAcs,ClearAcs}
        /// </summary>
        public static void SaveUserMapAcs(string json)
        {
            // The JSON may be an array of rows or a single object. Any other decoded value leaves
            // the list empty, and nothing is saved.
            object o = APExternal.Decode(json);
            ArrayList rows = o as ArrayList;
            if (rows == null)
            {
                rows = new ArrayList();
                if (o is Hashtable)
                    rows.Add(o);
            }
            foreach (object r in rows)
            {
                // Entries in the array that are not objects are skipped.
                Hashtable row = r as Hashtable;
                if (row != null)
                    SaveAcs(row);
            }
        }

        private static void SaveAcs(Hashtable row)
        {
            // Only the listed keys are copied, so any ID the client sends is ignored. The record
            // ID is taken from the lookup below.
            Hashtable hs = new Hashtable();
            hs["UserID"] = APExternal.ToString(row["UserID"], "");
            hs["UserName"] = APExternal.ToString(row["UserName"], "");
            hs["MapID"] = APExternal.ToString(row["MapID"], "");
            foreach (string k in new[] { "EditAcs", "DeleteAcs", "LookAcs", "ClearAcs" })
                hs[k] = APExternal.ToBooleanValueInt(row[k]);
            // Whether a record exists is decided by the UserID and MapID pair. Saving the same
            // pair twice therefore updates one record instead of creating a duplicate.
            ArrayList old = DALMap.GetMapAcsByUser(APExternal.ToString(hs["UserID"], ""), APExternal.ToString(hs["MapID"], ""));
            if (old.Count > 0)
            {
                hs["ID"] = ((Hashtable)old[0])["ID"];
                DALMap.UpdateMapACS(hs);
            }
            else
                DALMap.InsertMapACS(hs);
        }
    }
}
