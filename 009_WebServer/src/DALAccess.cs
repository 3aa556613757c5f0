/*
 * Builds and runs SQL for access groups (TACCESS), the door and time-zone items attached to them
 * (TAccessItems) and per-employee access rows (TEmpAccess). Results come back through DBSys as
 * ArrayList, DataTable, DataSet or a list of hashtables. CheckAreaIDIn and CheckAccessIDIn return
 * filter fragments that each begin with " and". They are appended to base queries that already
 * have a WHERE clause. Comma-separated ID strings pass through ToIdList before being spliced into
 * IN lists, while text and most single values travel as named parameters in a Hashtable.
 * GetLiftAcsTzIDTrees also reads cached door and door-time tables from MemoryTBHandle to build one
 * LiftAcsDoor per lift controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WebServer {
    public class DALAccess {

        /// <summary>
        /// Spliced verbatim into "Type in(...)" by GetAccessDoors and GetAllAcsDoors, so it must
        /// stay a comma-separated list of integers for the SQL to parse.
        /// </summary>
        public static string AccessType = "0,1,2,10,16,18,19,21,20,22,23,24,25,26,28,29,30,31,32,33,34,35,36,37,38,39,40,41,42,43,44,50,51,52,53,54,55,56,57,58";

        /// <summary>
        /// Removes every access item on any door of the given controller; the subquery resolves the
        /// controller to its doors, and ControlID travels as a parameter.
        /// </summary>
        public static void DeleteAccessItemByCId(string ControlID) {
            string sql = "delete TAccessItems where DoorID in (select DoorID from TDoor \r\n                            where ControlID = @ControlID)";
            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            DBSys.Execute(sql, ht);
        }
        /// <summary>
        /// Tree rows set pid to DoorID, so each time-zone item hangs under its door; an AcsID of 0
        /// or less skips the group filter, and being an int it is spliced as a plain number.
        /// </summary>
        public static ArrayList GetAcsTzIDTrees(String UserID, String key, int AcsID, string AreaSelect) {
            string sql = "select id,DoorID, DoorID as pid,TzItem as Item,AccessItemsType from VAllAccessItems where (DoorID>0)";
            Hashtable ht = new Hashtable();
            if (AcsID > 0)
                sql += " and (AccessID=" + AcsID + ")";
            // UserID fills CheckAreaIDIn's AreaList slot, so it is read as an area ID list; an
            // empty value or "0" adds no restriction from it.
            sql += CheckAreaIDIn(UserID, AreaSelect);
            if (!string.IsNullOrEmpty(key)) {
                sql += " and (DoorName like '%' + @key + '%')";
                ht["key"] = key;
            }
            var list = DBSys.Select(sql, ht);
            return list;
        }

        /// <summary>
        /// Runs one query over enabled Type 5 controllers, optionally drops controllers outside
        /// AreaSelect in memory, then builds one LiftAcsDoor per distinct ControlID from that
        /// controller's rows and the cached door tables.
        /// </summary>
        public static ArrayList GetLiftAcsTzIDTrees(String UserID, String key, int AcsID, string AreaSelect)
        {
            ArrayList temList = new ArrayList();
             
            // The AcsID filter sits inside the derived table, so the left join still returns
            // controllers that have no items in this group, with null item columns; DoorNum counts
            // the joined TDoor rows in each group.
            string sql = "SELECT t.ControlID,t.[Name],ti.[Type], ti.STDoor,ti.TzItem,t.AreaID,ti.DoorID,COUNT(t2.DoorID) AS DoorNum FROM TControl t LEFT JOIN \r\n                           (SELECT * FROM TAccessItems WHERE TAccessItems.AccessID=" + AcsID + ")ti ON t.ControlID=ti.ControlID  LEFT JOIN TDoor t2 ON t2.ControlID=t.ControlID\r\n                           WHERE t.[Type]=5 AND t.[Enable]=1 GROUP BY t.ControlID,t.[Name],ti.[Type], ti.STDoor,ti.TzItem,t.AreaID,ti.DoorID ";
            DataTable dt = DBSys.QueryDataTable(sql);
            // ControlID comes from TControl, the non-joined side, and is parsed directly; the
            // left-joined columns go through APExternal helpers that fall back to 0 or "". The
            // query is deferred, so every later Count, First or Where re-enumerates the table
            // rows.
            var dtIEnum = dt.AsEnumerable().Select(t => new { ControlID = int.Parse(t["ControlID"].ToString()), Name = APExternal.ToString(t["Name"], ""), Type = APExternal.ToInt(t["Type"], 0), STDoor = APExternal.ToString(t["STDoor"], ""), TzItem = APExternal.ToInt(t["TzItem"], 0), AreaID = APExternal.ToInt(t["AreaID"], 0), DoorID = APExternal.ToInt(t["DoorID"], 0), DoorNum = APExternal.ToInt(t["DoorNum"], 0) });
            Hashtable hsAid = new Hashtable();
            Hashtable hsAcs = new Hashtable();
            if (!string.IsNullOrEmpty(AreaSelect))
            {
                // Each entry is parsed with int.Parse, so an empty entry such as the one left by a
                // trailing comma throws a FormatException.
                string[] list = AreaSelect.Split(',');
                foreach (var itm in list)
                {
                    hsAid[(int.Parse(itm))] = 1;
                }

                // The Hashtable is keyed by boxed ints, and lookups with an equal int match. With
                // AreaSelect "3,7", only rows whose AreaID is 3 or 7 are kept, and rows whose area
                // defaulted to 0 are dropped unless 0 is listed.
                dtIEnum = dtIEnum.Where(t => hsAid[t.AreaID] != null);
            }
            IEnumerable<int> ids = dtIEnum.Select(t => t.ControlID).Distinct();
            foreach (var id in ids)
            {
                var ie = dtIEnum.Where(t => t.ControlID == id);//装门控器信息
                DALAccess.LiftAcsDoor liftAcsDoor = new LiftAcsDoor();

                if (ie.Count() > 0)//无数据下一条
                {
                    var tm = ie.First();

                    liftAcsDoor.id = tm.ControlID;
                    // Door names come from the cached VDoor table for this controller, sorted by
                    // DoorID parsed as a number so that 10 follows 9; DoorName[i] belongs to the
                    // i-th lowest DoorID.
                    var l1 = MemoryTBHandle.VDoor.GetVDoorDataTable(liftAcsDoor.id.ToString()).OrderBy(t=>int.Parse(t["DoorID"].ToString())).ToList();
                    liftAcsDoor.DoorName = new string[l1.Count];
                    for (int i = 0; i < liftAcsDoor.DoorName.Length; i++)
                    {
                        liftAcsDoor.DoorName[i] = l1[i]["DoorName"].ToString();
                    }
                    liftAcsDoor.Name = tm.Name;
                    liftAcsDoor.DoorNum = tm.DoorNum;
                    
                    // Type 2 rows carry the floor STDoor string written by SaveLiftAccessDoorTZ,
                    // and Type 3 rows carry the per-door time-zone items written by
                    // SaveLiftAccessItems.
                    var ie2 = ie.Where(t => t.Type == 2);
                    var itemDoorTZ = ie.Where(t => t.Type == 3).OrderBy(t=>t.TzItem).Select(t => new { t.TzItem, t.DoorID }); //装门禁时区
                    int STDoorID = 0;
                    if (itemDoorTZ.Count() > 0)
                    {
                        // The door of the lowest-numbered Type 3 item selects which cached
                        // time-zone table is read; with no Type 3 rows, door 0 is looked up.
                        STDoorID = itemDoorTZ.First().DoorID;
                    }
                    var t2 = MemoryTBHandle.TDoorTime.GetDoorTZ(STDoorID.ToString());
                    var t3 = t2.Select(t => new { id = APExternal.ToInt(t["id"], 0), Item = APExternal.ToInt(t["Item"], 0) });


                    if (ie2.Count() > 0)//装楼层时区
                    {
                        var ifirst = ie2.First();
                        // Only the first Type 2 row's STDoor is used; with none, the string stays
                        // empty.
                        liftAcsDoor.STDoor = ifirst.STDoor;
                    }
                    else
                    {
                        liftAcsDoor.STDoor = "";
                    }
                    string tzIdsList = "";
                    liftAcsDoor.TzItem = new int[itemDoorTZ.Count()];
                    int index = 0;
                    foreach (var itm in itemDoorTZ)
                    {
                        // Matches each item number to a row of the door's time-zone table. For
                        // example, items 1 and 2 mapping to ids 14 and 15 build ",14,15", and the
                        // leading comma is cut later to leave "14,15".
                        var iocp = t3.Where(t => t.Item == itm.TzItem);
                        if (iocp.Count() > 0)
                        {
                            tzIdsList = tzIdsList + "," + iocp.First().id;
                        }
                        // TzItem records every item, even when no time-zone id matched, so it can
                        // hold more entries than TZ lists.
                        liftAcsDoor.TzItem[index] = itm.TzItem;
                        index++;
                    }
                    if (tzIdsList != "")
                    {
                        tzIdsList = tzIdsList.Substring(1);
                    }
                    liftAcsDoor.TZ = tzIdsList;
                    temList.Add(liftAcsDoor);
                }
            }
            return temList;
        }

        /// <summary>
        /// One element of the list returned by GetLiftAcsTzIDTrees: controller id and name, ordered
        /// door names, the floor STDoor string, item numbers and their time-zone ids as a comma
        /// list in TZ.
        /// </summary>
        class LiftAcsDoor
        {
            public int id { get; set; }
            public string Name { get; set; }

            public string[] DoorName { get; set; } = new string[0];

            public int Type { get; set; }
            public string STDoor { get; set; }

            public int[] TzItem { get; set; }
            public string TZ { get; set; }
            public int DoorNum { get; set; }
        }


        /// <summary>
        /// All filters are ANDed, so a positive AcsID and a non-empty AcsSelect can both apply;
        /// doorStr further limits the rows to the listed doors, and img names the tree icon.
        /// </summary>
        public static ArrayList GetAcsTZTrees(int AcsID, string AcsSelect,
                    String UserID, String doorStr, string AreaSelect) {
            string sql = "select *, id, DoorID as pid, 'bullet.png' as img from VAllAccessItems where (DoorID>0)";
            if (AcsID > 0) sql += " and (AccessID=" + AcsID + ")";
            if (!String.IsNullOrEmpty(AcsSelect)) sql += " and (AccessID in(" + ToIdList(AcsSelect) + "))";
            sql += CheckAreaIDIn(UserID, AreaSelect);
            if (!string.IsNullOrEmpty(doorStr)) sql += " and (DoorID in(" + ToIdList(doorStr) + "))";
            return DBSys.Select(sql, null);
        }

        /// <summary>
        /// Splits on commas, drops blank entries and re-emits each entry as a parsed long, so " 3,
        /// ,007" becomes "3,7". Non-numeric or out-of-range entries throw, and null or all-blank
        /// input returns "".
        /// </summary>
        private static string ToIdList(string ids) {
            return string.Join(",", (ids ?? "").Split(',')
                .Where(s => s.Trim().Length > 0)
                .Select(s => long.Parse(s.Trim()).ToString()));
        }

        /// <summary>
        /// Both lists can apply and are ANDed, giving their intersection. AreaList "1,2" with
        /// AreaSelect "2" yields " and (AreaID in(1,2)) and (AreaID in(2))", while AreaList "0" or
        /// empty adds nothing.
        /// </summary>
        public static string CheckAreaIDIn(string AreaList, string AreaSelect) {
            string sql = "";
            if (!string.IsNullOrEmpty(AreaList))
                if (AreaList != "0")
                    sql += " and (AreaID in(" + ToIdList(AreaList) + "))";
            if (!string.IsNullOrEmpty(AreaSelect)) sql += " and (AreaID in(" + ToIdList(AreaSelect) + "))";
            return sql;
        }

        /// <summary>
        /// Same rules as CheckAreaIDIn, but both lists filter on AccessID despite the parameter
        /// names.
        /// </summary>
        public static string CheckAccessIDIn(string AreaList, string AreaSelect) {
            string sql = "";
            if (!string.IsNullOrEmpty(AreaList))
                if (AreaList != "0")
                    sql += " and (AccessID in(" + ToIdList(AreaList) + "))";
            if (!string.IsNullOrEmpty(AreaSelect)) sql += " and (AccessID in(" + ToIdList(AreaSelect) + "))";
            return sql;
        }

        /// <summary>
        /// Groups whose UpAccessID is 0 get pid -1, which marks them as tree roots.
        /// </summary>
        public static ArrayList GetAccessTree() {
            string sql = @"select ACCESSID,AccessName,case when UpAccessID=0 then -1 else  UpAccessID end as pid,
                    ACCESSID as id from TACCESS";
            return DBSys.Select(sql, null);
        }

        public static List<Hashtable> GetEmpAccess() {
            string sql = @"SELECT a.EmpAcsID, a.EmployeeID, a.AreaID, t.ControlID, a.DoorID, a.DoorIndex AS DoorAddress,a.TzItem, a.AccessNID,a.STDoor,
t.[Type],a.[Type] AS empAcsType FROM (SELECT * FROM TEmpAccess)a LEFT 
JOIN (SELECT t2.ControlID,t2.[Type],t3.DoorID FROM TControl t2 JOIN TDoor t3 ON t3.ControlID=t2.ControlID)t ON t.DoorID=a.DoorID";

            return APExternal.DataTableToListHashtable(DBSys.QueryDataTable(sql));
        }

        /// <summary>
        /// Builds an APPage from data's "index" and "size" and writes "defaultsort" into the
        /// caller's hashtable before handing it to DBUtil.GetsortOrder. An optional "key" filters
        /// AccessName by substring as a parameter.
        /// </summary>
        public static Hashtable GetLikeData(Hashtable data) {
            string AreaLike = "";
            string sql = "";
            Hashtable ht = new Hashtable();
            if (data.Contains("key")) {
                AreaLike = data["key"].ToString();
            }
            var page = new APPage("", AreaLike: AreaLike, UserName: "", Address: "",
                    Seledted: data["index"], PageSize: data["size"], Tag: null, Name: null, Value: null, Item: null);

            data["defaultsort"] = "AccessName";
            sql = @"select ACCESSID,AccessName,(case when UpAccessID=0 then -1 else  UpAccessID end) as UpAccessID,
                        ACCESSID as id from TACCESS";
            if (!string.IsNullOrEmpty(AreaLike)) {
                sql += " where (AccessName  like  '%' + @AccessLike + '%'\n)";
                ht["AccessLike"] = AreaLike;
            }
            sql = DBUtil.GetsortOrder(sql, data);
            ArrayList list = DBSys.Select(sql, ht);
            return DBUtil.GetSelectRs(list, page);
        }


        /// <summary>
        /// page.Userid goes to CheckAccessIDIn, so it is used as an access-group ID list here.
        /// TzItem and STDoor are constant 0 columns, and page.Key filters Name by substring.
        /// </summary>
        public static ArrayList GetAccessDoors(APPage page, string AcsSelect) {
            string sql = @"select DoorID,Name,AreaID,ControlID,0 as TzItem,0 as STDoor,DoorID as id,-1 as pid ,
                    'door.png' as img from VAccessDoor where (DoorID>0) and Type in(" + AccessType + ")";
            Hashtable ht = new Hashtable();
            sql += CheckAccessIDIn(page.Userid, AcsSelect);
            if (!string.IsNullOrEmpty(page.Key)) {
                sql += " and (Name like '%' + @Key + '%')";
                ht["Key"] = page.Key;
            }
            sql = DBUtil.GetsortOrder(sql, page, "Name");
            return DBSys.Select(sql, ht);
        }

        /// <summary>
        /// The whole data hashtable is the parameter set, and a present ACCESSID restricts the
        /// result to that one group; otherwise all groups are returned with a fixed icon and otype
        /// "acs".
        /// </summary>
        public static ArrayList GetData(Hashtable data) {
            string Id = "";
            if (data.Contains("ACCESSID")) Id = data["ACCESSID"].ToString();
            string sql = @"select case when UpAccessID=0 then -1 else UpAccessID end as UpAccessID,
                    ACCESSID,AccessName,ACCESSID as id , 'group.png' as img,'acs' as otype from TACCESS";
            if (Id != "") {
                sql += " where ACCESSID = @ACCESSID";
            }
            ArrayList list = DBSys.Select(sql, data);
            return list;
        }
        /// <summary>
        /// Same query as GetData, then a synthetic entry with ACCESSID and id -1, null UpAccessID
        /// and a localized name is appended after the database rows.
        /// </summary>
        public static ArrayList GetDataEmp(Hashtable data) {
            string Id = "";
            if (data.Contains("ACCESSID")) Id = data["ACCESSID"].ToString();
            string sql = @"select case when UpAccessID=0 then -1 else UpAccessID end as UpAccessID,
                    ACCESSID,AccessName,ACCESSID as id , 'group.png' as img,'acs' as otype from TACCESS";
            if (Id != "") {
                sql += " where ACCESSID = @ACCESSID";
            }
            ArrayList list = DBSys.Select(sql, data);
            Hashtable newdata = new Hashtable();
            newdata["UpAccessID"] = null;
            newdata["ACCESSID"] = -1;
            newdata["id"] = -1;
            newdata["img"] = "group.png";
            newdata["otype"] = "acs";
            newdata["AccessName"] = AcsLanguage.ChangeLang.GetBackstageString("DoeditEmpAcsUp", "Employee", "");
            list.Add(newdata);
            return list;
        }

        public static ArrayList GetDataAccess(Hashtable data, string UserID = "") {
            string Id = "";
            string sql;
            // User "1" sees all groups, or one if ACCESSID is given. Any other user loses every
            // group that has an item on a door whose controller area is in another user's
            // TUserArea rows. A group is also dropped when the door's area is not among this
            // user's areas and another user has any area row.
            if(UserID == "1") {
                if (data.Contains("ACCESSID")) {
                    Id = data["ACCESSID"].ToString();
                }
                sql = @"select case when UpAccessID=0 then -1 else UpAccessID end as UpAccessID,
                    ACCESSID,AccessName,ACCESSID as id , 'group.png' as img from TACCESS";
                if (Id != "") {
                    sql += " where ACCESSID = @ACCESSID";
                }
            } else {
                sql = @"select case when UpAccessID=0 then -1 else UpAccessID end as UpAccessID,
                    TACCESS.ACCESSID,AccessName,TACCESS.ACCESSID as id , 'group.png' as img from TACCESS WHERE ACCESSID NOT IN(SELECT distinct ti.AccessID FROM TAccessItems ti JOIN 
                    (SELECT TDoor.DoorID FROM TDoor JOIN TControl t ON t.ControlID = TDoor.ControlID 
                    JOIN TUserArea ta ON (ta.AreaID = t.AreaID OR t.AreaID not IN(select AreaID from TUserArea where TUserArea.UserID="+ ToIdList(UserID) +")) WHERE ta.UserID<>"+ ToIdList(UserID) +")a ON a.DoorID=ti.DoorID)";
            }
            

            // In the non-"1" branch, ACCESSID in data does not filter the result, because that SQL
            // has no @ACCESSID.
            ArrayList list = DBSys.Select(sql, data);
            return list;
        }


        /// <summary>
        /// Deletes the group's items before the group row. RemoveAccessItems matches the group by
        /// data's "id" key while this delete uses "ACCESSID", and its false result does not stop
        /// the group deletion; only an exception from the second delete returns false.
        /// </summary>
        public static bool RemoveData(Hashtable data) {
            try {
                DALAccess.RemoveAccessItems(data);
                DBSys.Execute("delete from TACCESS where ACCESSID = @ACCESSID", data);
            }
            catch(Exception e1) {
                return false;
            }
            return true;
        }

        public static string SaveData(Hashtable data) {
            string num = "";
            string sql = "";
            string Id = "";
            if (data.Contains("ACCESSID")) Id = data["ACCESSID"].ToString();
            string _state = APExternal.ToString(data["_state"], "");
            // When APExternal.IsAdd reports 1, ACCESSID is kept or filled with a new GUID string
            // and written back into data. The insert names only AccessName and UpAccessID, and the
            // new key comes back from select @@IDENTITY through ExecuteWithid.
            if (1 == APExternal.IsAdd(_state)) {
                Id = APExternal.ToString(data["ACCESSID"], System.Guid.NewGuid().ToString());
                data["ACCESSID"] = Id;
                sql = @"insert into TACCESS (AccessName,UpAccessID) values(@AccessName, @UpAccessID) select @@IDENTITY";
            } else {
                sql = @"update TACCESS  set AccessName = @AccessName, UpAccessID = @UpAccessID 
                            where ACCESSID = @ACCESSID";
            }
            num = DBSys.ExecuteWithid(sql, data).ToString();
            return num;
        }

        /// <summary>
        /// Same shape as GetAccessDoors but reads VAcsAllDoor, and page.Userid is used as an area
        /// ID list rather than an access list.
        /// </summary>
        public static ArrayList GetAllAcsDoors(APPage page, string AreaSelect) {
            string sql = @"select DoorID,Name,AreaID,ControlID,DoorID as id,-1 as pid , 'door.png' as img from VAcsAllDoor 
                    where (DoorID>0) and Type in(" + AccessType + ")";
            Hashtable ht = new Hashtable();
            sql += CheckAreaIDIn(page.Userid, AreaSelect);
            if (!string.IsNullOrEmpty(page.Key)) {
                sql += " and (Name like '%' + @Key + '%')";
                ht["Key"] = page.Key;
            }
            sql = DBUtil.GetsortOrder(sql, page, "Name");
            return DBSys.Select(sql, ht);
        }
        /// <summary>
        /// Lift variant: reads VAcsAllLiftDoor and applies no AccessType filter.
        /// </summary>
        public static ArrayList GetAllLiftAcsDoors(APPage page, string AreaSelect) {
            string sql = @"select DoorID,Name,AreaID,ControlID,DoorID as id,-1 as pid , 'door.png' as img from VAcsAllLiftDoor 
                    where (DoorID>0) ";
            Hashtable ht = new Hashtable();
            sql += CheckAreaIDIn(page.Userid, AreaSelect);
            if (!string.IsNullOrEmpty(page.Key)) {
                sql += " and (Name like '%' + @Key + '%')";
                ht["Key"] = page.Key;
            }
            sql = DBUtil.GetsortOrder(sql, page, "Name");
            return DBSys.Select(sql, ht);
        }
        /// <summary>
        /// Overload that limits the result to one group by AcsID and to areas rather than to an
        /// access-group list.
        /// </summary>
        public static ArrayList GetAccessDoors(APPage page, int AcsID, string AreaSelect) {
            string sql = @"select DoorID,Name,AreaID,ControlID,0 as TzItem,0 as STDoor,DoorID as id,-1 as pid , 
                        'door.png' as img from VAccessDoor where (DoorID>0) and Type in(" + AccessType + ")";
            Hashtable ht = new Hashtable();
            if (AcsID > 0) sql += " and (AccessID=" + AcsID + ")";
            sql += CheckAreaIDIn(page.Userid, AreaSelect);
            if (!string.IsNullOrEmpty(page.Key)) {
                sql += " and (Name like '%' + @Key + '%')";
                ht["Key"] = page.Key;
            }
            sql = DBUtil.GetsortOrder(sql, page, "Name");
            return DBSys.Select(sql, ht);
        }

        /// <summary>
        /// Exactly one condition applies, in priority order: "id" (group), then "DoorID" plus
        /// "Item", then "ControlID". With none of these keys it returns false without touching the
        /// database, and "1=1" lets each condition start with "and".
        /// </summary>
        public static bool RemoveAccessItems(Hashtable data) {
            try {
                string sql = @"delete TAccessItems where 1=1";
                if (data.Contains("id")) sql += " and AccessID =@id";
                else if (data.Contains("DoorID")) sql += " and DoorID = @DoorID and TzItem=@Item";
                else if (data.Contains("ControlID")) sql += " and DoorID in (select DoorID from TDoor where ControlID=@ControlID)";
                else return false;
                DBSys.Execute(sql, data);
            }
            catch (Exception e1) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike RemoveAccessItems, the conditions combine, and with neither "id" nor "DoorID" the
        /// statement is "where 1=1" and deletes every row.
        /// </summary>
        public static bool RemoveAccessItemsOne(Hashtable data) {
            try {
                string sql = @"delete TAccessItems where 1=1";
                if (data.Contains("id")) { sql += " and AccessID =@id"; }
                if (data.Contains("DoorID")) { sql += " and DoorID = @DoorID and TzItem=@Item"; }
                DBSys.Execute(sql, data);
            }
            catch (Exception e1) {
                return false;
            }
            return true;
        }

        public static string SaveAccessItems(Hashtable data) {
            string sql = @"insert into TAccessItems (ControlID,AccessID,DoorID,TzItem,
                            AccessNID,AreaID,Type, DoorIndex)values(@ControlID,@AccessID,
                            @DoorID,@Item,0,0,0,0)";
            return DBSys.ExecuteWithid(sql, data).ToString(); ;
        }
        /// <summary>
        /// Writes a Type 3 item, the per-door time-zone row that GetLiftAcsTzIDTrees reads back.
        /// </summary>
        public static string SaveLiftAccessItems(Hashtable data) {
            string sql = @"insert into TAccessItems (ControlID,AccessID,DoorID,TzItem,
                            AccessNID,AreaID,Type, DoorIndex)values(@ControlID,@AccessID,
                            @DoorID,@Item,0,0,3,0)";
            return DBSys.ExecuteWithid(sql, data).ToString(); ;
        }
        public static string SaveLiftAccessDoorTZ(Hashtable data) {
            // One batch deletes the existing Type 2 row for AccessID2/ControlID2 and then inserts
            // a new Type 2 row with STDoor, so data must carry both the "2" keys and the plain
            // keys.
            string sql = @"DELETE FROM TAccessItems WHERE AccessID=@AccessID2 AND ControlID=@ControlID2 AND [Type]=2 insert into TAccessItems (ControlID,AccessID,DoorID,TzItem,
                            AccessNID,AreaID,Type, DoorIndex,STDoor)values(@ControlID,@AccessID,
                            @DoorID,@Item,0,0,2,0,@STDoor)";
            return DBSys.ExecuteWithid(sql, data).ToString(); ;
        }

        /// <summary>
        /// Non-deleted items of one controller limited to the listed groups; ControlID is a
        /// parameter while AcsSelect goes through ToIdList.
        /// </summary>
        public static ArrayList GetAcsByCIdwithSel(string ControlID, string AcsSelect) {
            string sql = @"SELECT id, DoorID,DoorAddress,TzItem,ControlID,AccessID,Type from VAllAccessItems where (Deleted=0)";
            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            sql += " and (ControlID=@ControlID)";
            sql += " and (AccessID in(" + ToIdList(AcsSelect) + "))";
            return DBSys.Select(sql, ht);
        }

        public static DataSet GetAcsByCIdwithSel() {
            // Two statements in one batch: first all non-deleted items, then every Type 2 row with
            // its STDoor string.
            string sql = "SELECT id, DoorID,DoorAddress,TzItem,ControlID,AccessID,Type from VAllAccessItems where (Deleted=0) " + 
                " SELECT ti.AccessID, ti.ControlID, ti.STDoor FROM TAccessItems ti WHERE ti.[Type]=2";
            return DBSys.Query(sql, null);
        }

        /// <summary>
        /// Same rows as GetAcsTZTrees with only the door filter; an empty doorStr returns items for
        /// all doors.
        /// </summary>
        public static ArrayList GetDoorTZ(string doorStr) {
            string sql = "select *, id, DoorID as pid, 'bullet.png' as img from VAllAccessItems where (DoorID>0)";
            if (!string.IsNullOrEmpty(doorStr)) sql += " and (DoorID in(" + ToIdList(doorStr) + "))";
            return DBSys.Select(sql, null);
        }
        public static ArrayList GetAcsDoorByEmp(string id) {
            // The WHERE on EmployeeID, a TEmpAccess column, discards unmatched rows from the left
            // join, so only groups linked to this employee appear.
            string sql = @"SELECT ACCESSID,t.ACCESSID AS id,AccessName,AccessName AS Name,t2.AreaID, t2.DoorID, t2.DoorIndex,t2.TzItem, t2.AccessNID, NULL AS [Type],0 AS DoorAddress,0 as ControlID,UpAccessID,'bullet.png' as img,'acs' as otype  FROM TACCESS t left join TEmpAccess t2 on t.AccessID=t2.AccessNID where EmployeeID=@id";
            Hashtable ht = new Hashtable();
            ht["id"] = id;
            return DBSys.Select(sql, ht);
        }
        public static ArrayList GetAcsByEmp(string id) {
            // Reads the employee's single assigned group from VEmployee.
            string sql = @"select ACCESSID AS id,AccessName as Name from VEmployee where EmployeeID=@id";
            Hashtable ht = new Hashtable();
            ht["id"] = id;
            return DBSys.Select(sql, ht);
        }
        public static ArrayList GetAcsByEmpFromEmpAccess(string id) {
            // Rows with a null TzItem are group-level assignments rather than door time-zone
            // entries.
            string sql = @"select EmployeeID,AccessNID as id,a.AccessName as Name,a.ACCESSID from TEmpAccess t left join TACCESS a on t.AccessNID=a.ACCESSID where EmployeeID=@id and TzItem is null";
            Hashtable ht = new Hashtable();
            ht["id"] = id;
            return DBSys.Select(sql, ht);
        }
        public static ArrayList GetAcsByEmpFromEmpAccessTZ(string id) {
            // Rows with Type above 0, each joined to its door time-zone name and id by matching
            // both Item and DoorID in TDoorTime.
            string sql = @"SELECT ACCESSID,t.ACCESSID AS id,AccessName,AccessName AS Name,t2.AreaID, t2.DoorID, t2.DoorIndex,t2.TzItem, t2.AccessNID,t2.[Type],0 AS DoorAddress,0 as ControlID,UpAccessID,'bullet.png' as img,tt.DoorTimeName,tt.ID AS tzid  FROM TEmpAccess t2 LEFT join TACCESS t on t.AccessID=t2.AccessNID LEFT JOIN TDoorTime tt ON tt.Item=t2.TzItem AND tt.DoorID=t2.DoorID where EmployeeID=@id and t2.[Type]>0";
            Hashtable ht = new Hashtable();
            ht["id"] = id;
            return DBSys.Select(sql, ht);
        }
        public static bool InsertDoorTZ(DataTable list) {
            try {
                // The DataTable columns must line up with TEmpAccess; any exception is reported as
                // false.
                return DBSys.SqlBulkCopyByDatatable("TEmpAccess", list);
            } catch (Exception e1) {
                return false;
            }
            
        }
        /// <summary>
        /// Removes all of the employee's TEmpAccess rows; with isAcsArr the same batch also resets
        /// TEmployee.ACCESSID to -1.
        /// </summary>
        public static void DeleteTEmpAccess(int employeeID,bool isAcsArr) {
            string sql = "delete from tempaccess where employeeID=" + employeeID;
            if (isAcsArr) {
                sql += " UPDATE TEmployee SET ACCESSID = -1 WHERE EmployeeID=" + employeeID;
            }
           DBSys.Execute(sql, null);
        }
        public static void UpdateEmpAcs(int employeeID,int ACCESSID) {
            string sql = " UPDATE TEmployee SET ACCESSID = " + ACCESSID + " WHERE EmployeeID=" + employeeID;
            DBSys.Execute(sql, null);
        }
        public static DataTable QueryAllTEmpAccess() {
            string sql = "SELECT ta.EmployeeID, ta.AccessNID FROM TEmpAccess ta";
           return DBSys.QueryDataTable(sql);
        }
        public static void BatchInsertEmpAccess(List<Model.MTEmpAccess> mTEmpAccesses) {
            // "1<>1" returns no rows but gives an empty table with the TEmpAccess schema for the
            // new rows; a null result ends the method without inserting.
            string sql = "SELECT * FROM TEmpAccess ta WHERE 1<>1";
            DataTable dt = DBSys.QueryDataTable(sql);
            if (dt == null) return;
            foreach (var itm in mTEmpAccesses) {
                DataRow dr = dt.NewRow();
                dr["EmployeeID"] = itm.EmployeeID;
                dr["AccessNID"] = itm.AccessNID;
                dr["Type"] = itm.Type;
                // Only EmployeeID, AccessNID and Type are filled, and the door and time-zone
                // columns are set to DBNull explicitly.
                dr["AreaID"] = DBNull.Value;
                dr["ControlID"] = DBNull.Value;
                dr["DoorID"] = DBNull.Value;
                dr["DoorIndex"] = DBNull.Value;
                dr["TzItem"] = DBNull.Value;
                dr["STDoor"] = DBNull.Value;
                dt.Rows.Add(dr);
            }
            DBSys.SqlBulkCopyByDatatable("TEmpAccess", dt);
        }

        public static void DeleteArrTEmpAccess(int employeeID, string idArr) {
            // Deletes only the listed groups for this employee; ToIdList keeps the spliced list
            // numeric.
            string sql = "DELETE FROM TEmpAccess WHERE EmployeeID=" + employeeID + " AND AccessNID IN(" + ToIdList(idArr) + ")";
            DBSys.Execute(sql, null);
        }
        public static void DeleteEmpAccess(int employeeID) {
            string sql = "DELETE FROM TEmpAccess WHERE EmployeeID=" + employeeID;
            DBSys.Execute(sql, null);
        }
        public static DataTable QueryAllTACCESS() {
            string sql = "SELECT * FROM TACCESS";
            return DBSys.QueryDataTable(sql);
        }
    }
}
