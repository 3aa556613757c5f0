/*
 * Data access for controllers (TControl), their doors (TDoor and the VDoor view), door time zones
 * (TDoorTime), employee access lists, and several side tables that track collectors, status
 * uploads, sync records and token rows. Each method builds a SQL string, appends optional filters,
 * and runs it through DBSys. Select returns an ArrayList of Hashtable rows, Query returns a
 * DataSet, Execute returns a bool, and ExecuteWithid returns an int id. Most controller and door
 * queries are narrowed by the fragment from DBUtil.GetControllerType(), and a few reads use
 * MemoryTBHandle caches instead of the database. Creating a controller means calling
 * InsertHardware, then InsertDoor with the id it returns, then InsertDoorTz with both ids.
 * Removing one means calling RemoveDoor, which clears time zones and access items before the door
 * rows, because that cleanup finds its rows through TDoor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using AcsSystem;
using AcsLanguage;
using WebServer.DAL;

namespace WebServer
{
    /// <summary>
    /// Only static methods and no fields, so no state is shared between calls; every result comes
    /// straight from the database or a MemoryTBHandle cache.
    /// </summary>
    public class DALHardware
    {
        /// <summary>
        /// Finds the controller with this serial among the controller types allowed by
        /// DBUtil.GetControllerType(), and returns only the first matching row as picked by
        /// DBUtil.GetFirstRec.
        /// </summary>
        public static Hashtable GetControllerbySerial(string Serial)
        {
            // ControlID is selected a second time as "id", so callers can read the key under the
            // same name used by the other lookups in this class.
            string sql = "select *, ControlID as id from TControl  where Serial = @Serial";
            sql += " and " + DBUtil.GetControllerType();

            Hashtable param = new Hashtable();
            param["Serial"] = Serial;
            ArrayList reArray = DBSys.Select(sql, param);
            return DBUtil.GetFirstRec(reArray);
        }

        /// <summary>
        /// gets the ctrls w door A control.
        /// </summary>
        /// <returns>The ctrls w door A control.</returns>
        /// <param name="doors">Doors.</param>
        /// <param name="controls">Controls.</param>
        public static ArrayList GetCtrlsWDoorAControl(ArrayList doors,ArrayList controls) {
            // Both lists are turned into strings that are pasted into IN(...) clauses, and an
            // empty string is treated as "no filter" for that list.
            string doorStr=APExternal.ObjToStr(doors);
            string ctrlStr=APExternal.ObjToStr(controls);
            // The result is the serials of controllers that were picked directly or that own one
            // of the picked doors. With both lists the two conditions are ORed. With one list only
            // that condition applies. With neither list every controller of the allowed types is
            // returned.
            string sql = "select Serial from TControl where " + DBUtil.GetControllerType();
            if(ctrlStr!="")
            {
                if(doorStr!="") sql+= " and (TControl.ControlID in("+ctrlStr+") or (ControlID in (select ControlID from VDoor where   DoorID in("+doorStr+"))))";
                else sql+= " and (TControl.ControlID in("+ctrlStr+"))";
            }
            else{
                if(doorStr!="") sql+= " and (ControlID in (select ControlID from VDoor where   DoorID in("+doorStr+")))";

            }
            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }
        //门区域筛选可用控制器
        public static ArrayList GetControl_A()
        {
            // Returns every TControl row with no type filter, then appends one extra row whose
            // only keys are Name, set to the localized "AllDevice" text, and ControlID "-1". Being
            // added after the Select, it is the last element.
            string sql = "select *, ControlID ,Name  from TControl ";
            Hashtable ht = new Hashtable();
            ht.Add("Name", ChangeLang.GetBackstageString("AllDevice"));
            ht.Add("ControlID", "-1");
            ArrayList reArray = DBSys.Select(sql, null);
            reArray.Add(ht);
            return reArray;
        }

        /// <summary>
        /// 多区域查询
        /// </summary>
        /// <returns>The control b.</returns>
        public static ArrayList GetControl_B()
        {
            // Same query as GetControl_A, without the extra "AllDevice" row.
            string sql = "select *, ControlID ,Name  from TControl ";
            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }

        /// <summary>
        /// Returns one page of controllers plus the total count from a single batch. The first
        /// statement takes the top Size rows whose ids are not among the first Index*Size ids, and
        /// the second statement counts all rows that match. Every filter is appended to all three
        /// query strings, so the page, the skip list and the count always use the same conditions.
        /// </summary>
        public static Hashtable SearchsPage(APPage page, string AreaSelect, bool Includedis, bool onlyEnble, string AreaList,bool isNoEnable)
        {
            // A page size of 0 is treated as 5000 rows, so a caller that leaves Size unset still
            // gets a bounded result.
            if (page.Size == 0)
            {
                page.Size = 5000;
            }
            object size = page.Size;
            // Number of rows to skip. For example, Index 2 with Size 20 gives 40, so the page
            // holds rows 41 to 60. On the first page begin is 0, and "select top 0" yields no ids
            // to exclude.
            int begin = page.Index * page.Size;

            var type = "";
            // If the cached filter list of controller types is empty, the default type fragment is
            // used. Otherwise only the listed type values are allowed.
            var filterIdStr =MemoryTBHandle.FilterControllerConnect.GetFilterIDStr();
            if (filterIdStr == "")
            {
                type = DBUtil.GetControllerType();
            }
            else
            {
                type =" type in("+ filterIdStr + ") ";
            }
            // The constant columns progr and progrContent give every returned row those keys, with
            // 0 and an empty string as their values.
            string sql = "select top " + size.ToString() + " *,ControlID as id,0 as progr,'' as progrContent from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                            where " + type + "";
            string sqlPage = "select top " + begin.ToString() + " ControlID as id from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                            where " + type + "";
            string sqlCount = "select count(*) from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                            where " + type + "";

            // A Userid of "1" skips the area restriction. Every other user only sees controllers
            // whose AreaID is in AreaList.
            if (page.Userid != "1")
            {
                sql = sql + " and (TControl.AreaID in(" + AreaList + "))";
                sqlPage = sqlPage + " and (TControl.AreaID in(" + AreaList + "))";
                sqlCount = sqlCount + " and (TControl.AreaID in(" + AreaList + "))";
            }

            if (!String.IsNullOrEmpty(AreaSelect))
            {
                sql = sql + " and (TControl.AreaID in(" + AreaSelect + "))";
                sqlPage = sqlPage + " and (TControl.AreaID in(" + AreaSelect + "))";
                sqlCount = sqlCount + " and (TControl.AreaID in(" + AreaSelect + "))";
            }
            // Includedis false keeps only Enable=0 rows, and onlyEnble true keeps only Enable=1
            // rows. When Includedis is false and onlyEnble is true at the same time, both
            // conditions apply and no row can match.
            if (!Includedis)
            {
                sql += " and (Enable=0)";
                sqlPage += " and (Enable=0)";
                sqlCount += " and (Enable=0)";

            }
            if (onlyEnble)
            {
                sql += " and (Enable=1)";
                sqlPage += " and (Enable=1)";
                sqlCount += " and (Enable=1)";
            }
            Hashtable param = null;
            // The search key is bound as the @Key parameter and matched as a substring of Name or
            // Serial. param stays null when there is no key.
            if (!String.IsNullOrEmpty(page.Key))
            {
                param = new Hashtable();
                param["Key"] = page.Key;
                sql = sql + " and ((Name  like  '%' + @Key + '%') or (Serial like '%' + @Key + '%'))";
                sqlPage = sqlPage + " and ((Name  like  '%' + @Key + '%') or (Serial like '%' + @Key + '%'))";
                sqlCount = sqlCount + " and ((Name  like  '%' + @Key + '%') or (Serial like '%' + @Key + '%'))";
            }
            // isNoEnable removes controllers whose Type is 16 or 17.
            if (isNoEnable)
            {
                sql += " and TControl.Type NOT IN(16,17)";
                sqlPage +=" and TControl.Type NOT IN(16,17)";
                sqlCount += " and TControl.Type NOT IN(16,17)";
            }

            // Joins the page query, its NOT IN skip subquery and the count query into one command
            // text, so the DataSet comes back with the page rows in Tables[0] and the single count
            // value in Tables[1].
            string sqlText = sql + " and ControlID not in(" + sqlPage + ")  " + sqlCount;
            DataSet dataR = DBSys.Query(sqlText, param);
            // The count cell is converted with a fallback of 0 and passed to DBUtil.GetSelectRs
            // together with the page rows, which builds the returned Hashtable.
            Hashtable ht = DBUtil.GetSelectRs(dataR.Tables[0], APExternal.ToInt(dataR.Tables[1].Rows[0][0].ToString(), 0));
            return ht;
        }

        /// <summary>
        /// Unpaged version of the controller search. Here the area restriction depends only on
        /// AreaList: an empty AreaList or "0" means no area filter, whereas SearchsPage decides by
        /// Userid.
        /// </summary>
        public static ArrayList Searchs(APPage page, string AreaSelect, bool Includedis, bool onlyEnble, string AreaList,bool isNoEnable)
        {
            string sql = "select  *,ControlID as id from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                            where " + DBUtil.GetControllerType();
            if (!String.IsNullOrEmpty(AreaList))
            {
                if (AreaList != "0")
                    sql = sql + " and (TControl.AreaID in(" + AreaList + "))";
            }
            if (!String.IsNullOrEmpty(AreaSelect))
                sql = sql + " and (TControl.AreaID in(" + AreaSelect + "))";
            if (!Includedis)
                sql += " and (Enable=0)";
            if (onlyEnble)
                sql += " and (Enable=1)";
            Hashtable param = null;
            if (!String.IsNullOrEmpty(page.Key))
            {
                param = new Hashtable();
                param["Key"] = page.Key;
                sql = sql + " and ((Name  like  '%' + @Key + '%') or (Serial like '%' + @Key + '%'))";
            }

            if (isNoEnable)
                sql += " and TControl.Type NOT IN(16,17)";

            // DBUtil.GetsortOrder adds the ordering from page, with Name as the default column.
            sql = DBUtil.GetsortOrder(sql, page, "Name");
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;
        }

        /// <summary>
        /// Same filters and ordering as Searchs, but the result is a DataTable. Without a search
        /// key it uses QueryDataTable, and with a key it runs the parameterised Query and takes its
        /// first table.
        /// </summary>
        public static DataTable SearchsDT(APPage page, string AreaSelect, bool Includedis, bool onlyEnble, string AreaList, bool isNoEnable)
        {
            string sql = "select  *,ControlID as id from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                            where " + DBUtil.GetControllerType();
            if (!String.IsNullOrEmpty(AreaList))
            {
                if (AreaList != "0")
                    sql = sql + " and (TControl.AreaID in(" + AreaList + "))";
            }
            if (!String.IsNullOrEmpty(AreaSelect))
                sql = sql + " and (TControl.AreaID in(" + AreaSelect + "))";
            if (!Includedis)
                sql += " and (Enable=0)";
            if (onlyEnble)
                sql += " and (Enable=1)";
            Hashtable param = null;
            if (!String.IsNullOrEmpty(page.Key))
            {
                param = new Hashtable();
                param["Key"] = page.Key;
                sql = sql + " and ((Name  like  '%' + @Key + '%') or (Serial like '%' + @Key + '%'))";
            }

            if (isNoEnable)
                sql += " and TControl.Type NOT IN(16,17)";

            sql = DBUtil.GetsortOrder(sql, page, "Name");
            DataTable reDt = param == null ? DBSys.QueryDataTable(sql) : DBSys.Query(sql, param).Tables[0];
            return reDt;
        }

        /// <summary>
        /// Lists every controller, enabled or not, with no Type 16/17 exclusion, and passes the
        /// rows with page to DBUtil.GetSelectRs to build the result table.
        /// </summary>
        public static Hashtable SearchControllers(APPage page, string AreaSelect, string AreaList)
        {
            ArrayList reArray = Searchs(page, AreaSelect, true, false, AreaList,false);
            return DBUtil.GetSelectRs(reArray, page);
        }
        /// <summary>
        /// DataTable version of SearchControllers with the same fixed flags.
        /// </summary>
        public static Hashtable SearchControllersDT(APPage page, string AreaSelect, string AreaList)
        {
            DataTable reArray = SearchsDT(page, AreaSelect, true, false, AreaList,false);
            return DBUtil.GetSelectRs(reArray, page);
        }

        /// <summary>
        /// Both filters are optional. Starting with "where 1=1" lets each condition be added with
        /// "and". With both arguments empty, every controller of the allowed types is returned.
        /// </summary>
        public static ArrayList GetHardware(string Serial = "", string ControlID = "")
        {
            String sql = "select *, ControlID as id from TControl  where 1=1 ";
            Hashtable param = new Hashtable();
            if (!String.IsNullOrEmpty(Serial))
            {
                sql = sql + " and Serial=@Serial";
                param["Serial"] = Serial;
            }
            if (!String.IsNullOrEmpty(ControlID))
            {
                sql = sql + " and ControlID=@ControlID";
                param["ControlID"] = ControlID;
            }
            sql = sql + " and " + DBUtil.GetControllerType();
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;
        }
        /// <summary>
        /// Loads controllers restricted either by the TypeID values configured in the
        /// filter-controller table or, if that table is empty, by the default controller-type
        /// fragment.
        /// </summary>
        public static ArrayList GetHardwareLoad()
        {
            String sql = "select *, ControlID as id from TControl  where 1=1 ";

            DAFilterControllerConnect dAFilterControllerConnect = new DAFilterControllerConnect();
            DataTable table =dAFilterControllerConnect.QueryFilterControllerConnectList();
            if (table != null && table.Rows.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                foreach (DataRow dr in table.Rows)
                {
                    builder.Append(APExternal.ToString(dr["TypeID"], "") + ",");
                }
                // Drops the trailing comma. For example, TypeID rows 3 and 5 give "3,5," and then
                // "3,5". This is only reached when the table has at least one row, so there is
                // always a comma to remove.
                String s1 = builder.ToString().Substring(0, builder.ToString().Length - 1);
                sql = sql + " and type in(" + s1 + ")";
            }
            else
            {
                sql = sql + " and " + DBUtil.GetControllerType();
            }
            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }

        /// <summary>
        /// Loads one controller by id, with no controller-type filter, and expands packed columns
        /// into separate keys for the edit form. If no row matches it returns an empty Hashtable.
        /// </summary>
        public static Hashtable GetController(string id)
        {
            string sql = "select *, ControlID as id from TControl  where  ControlID = @ControlID";
            Hashtable param = new Hashtable();
            param["ControlID"] = id;
            ArrayList reArray = DBSys.Select(sql, param);
            if (reArray.Count > 0)
            {

                Hashtable re1 = (Hashtable)reArray[0];
                // LockEach is replaced with its list form from DBUtil.Bit2List. EditParam converts
                // the list back with DBUtil.List2Bit before saving.
                re1["LockEach"] = DBUtil.Bit2List(APExternal.ToString(re1["LockEach"],""));
                // When AlarmMast has a value, its bits at positions 3 and 4, as read by
                // ByteToBitRead, are exposed as AlarmMast1 and AlarmMast2.
                if (APExternal.ToString(re1["AlarmMast"], "") != "")
                {
                    byte AlarmMast = APExternal.ToByte(re1["AlarmMast"]);
                    re1["AlarmMast1"] = APExternal.ByteToBitRead(AlarmMast, 3);
                    re1["AlarmMast2"] = APExternal.ByteToBitRead(AlarmMast, 4);
                }
                // LiftDoorJson holds several extra settings as JSON. Each one is copied to a
                // top-level key with a fallback of 1, except MCardsOpen and IsSubCard, which fall
                // back to 0.
                String json = APExternal.ToString(re1["LiftDoorJson"], "");
                if (json != "")
                {
                    // The "as" cast yields null when the JSON does not decode to a Hashtable, and
                    // then none of the extra keys are added.
                    Hashtable dicJson = APExternal.Decode(json) as Hashtable;
                    if (dicJson != null)
                    {
                        re1["TalkbackOpenTime"] = APExternal.ToInt(dicJson["TalkbackOpenTime"], 1);
                        re1["AlertTime"] = APExternal.ToInt(dicJson["AlertTime"], 1);
                        re1["ProhibitCardsTime"] = APExternal.ToInt(dicJson["ProhibitCardsTime"], 1);
                        re1["MCardsOpen"] = APExternal.ToInt(dicJson["MCardsOpen"], 0);
                        re1["MCardsOpenInOut"] = APExternal.ToInt(dicJson["MCardsOpenInOut"], 1);
                        re1["No2InputTime"] = APExternal.ToInt(dicJson["No2InputTime"], 1);
                        re1["IsSubCard"] = APExternal.ToInt(dicJson["IsSubCard"], 0);
                        // The Arbitrarily byte is split into four flags, Arbitrarily1 to
                        // Arbitrarily4, read from bit positions 1 to 4.
                        byte Arbitrarily = APExternal.ToByte(dicJson["Arbitrarily"]);
                        re1["Arbitrarily1"] = APExternal.ByteToBitRead(Arbitrarily, 1);
                        re1["Arbitrarily2"] = APExternal.ByteToBitRead(Arbitrarily, 2);
                        re1["Arbitrarily3"] = APExternal.ByteToBitRead(Arbitrarily, 3);
                        re1["Arbitrarily4"] = APExternal.ByteToBitRead(Arbitrarily, 4);
                    }

                }
                return re1;

            }
            else
            {

                return new Hashtable();
            }



        }

        /// <summary>
        /// Lift version of GetController. It also counts the controller's doors into DoorNum. When
        /// LiftDoorJson is empty it fills in a full set of default lift settings.
        /// </summary>
        public static Hashtable GetLiftController(string id)
        {
            string sql = "select *, ControlID as id from TControl  where  ControlID = @ControlID";
            Hashtable param = new Hashtable();
            param["ControlID"] = id;
            ArrayList reArray = DBSys.Select(sql, param);
            if (reArray.Count > 0)
            {
                Hashtable re1 = (Hashtable)reArray[0];
                re1["LockEach"] = DBUtil.Bit2List(APExternal.ToString(re1["LockEach"], ""));
                if (APExternal.ToString(re1["AlarmMast"], "") != "")
                {
                    byte AlarmMast = APExternal.ToByte(re1["AlarmMast"]);
                    re1["AlarmMast1"] = APExternal.ByteToBitRead(AlarmMast, 3);
                    re1["AlarmMast2"] = APExternal.ByteToBitRead(AlarmMast, 4);
                }
                String json = APExternal.ToString(re1["LiftDoorJson"], "");
                Hashtable dicJson = new Hashtable();
                // If the JSON is present but does not decode to a Hashtable, neither this branch
                // nor the default branch sets the lift keys, so they are missing from the result.
                if (json != "")
                {
                    dicJson = APExternal.Decode(json) as Hashtable;
                    if (dicJson != null)
                    {
                        re1["TalkbackOpenTime"] = APExternal.ToInt(dicJson["TalkbackOpenTime"], 1);
                        re1["AlertTime"] = APExternal.ToInt(dicJson["AlertTime"], 1);
                        re1["ProhibitCardsTime"] = APExternal.ToInt(dicJson["ProhibitCardsTime"], 1);
                        re1["MCardsOpen"] = APExternal.ToInt(dicJson["MCardsOpen"], 0);
                        re1["MCardsOpenInOut"] = APExternal.ToInt(dicJson["MCardsOpenInOut"], 1);
                        re1["No2InputTime"] = APExternal.ToInt(dicJson["No2InputTime"], 1);
                        re1["IsSubCard"] = APExternal.ToInt(dicJson["IsSubCard"], 0);
                        byte Arbitrarily = APExternal.ToByte(dicJson["Arbitrarily"]);
                        re1["Arbitrarily1"] = APExternal.ByteToBitRead(Arbitrarily, 1);
                        re1["Arbitrarily2"] = APExternal.ByteToBitRead(Arbitrarily, 2);
                        re1["Arbitrarily3"] = APExternal.ByteToBitRead(Arbitrarily, 3);
                        re1["Arbitrarily4"] = APExternal.ByteToBitRead(Arbitrarily, 4);
                    }
                }
                else
                {
                    // These defaults also overwrite the Group, OpenTime and FloorDelay values that
                    // came from the row, because those keys already exist in re1.
                    re1["Group"] = 1;
                    re1["OpenTime"] = 5;
                    re1["FloorDelay"] = 0;
                    re1["TalkbackOpenTime"] = 1;
                    re1["AlertTime"] = 1;
                    re1["ProhibitCardsTime"] = 1;
                    re1["MCardsOpen"] = 0;
                    re1["MCardsOpenInOut"] = 1;
                    re1["No2InputTime"] = 1;
                    re1["IsSubCard"] = 0;
                    re1["Arbitrarily1"] = 0;
                    re1["Arbitrarily2"] = 0;
                    re1["Arbitrarily3"] = 0;
                    re1["Arbitrarily4"] = 0;
                }
                // The same param table, which still holds ControlID, is reused for the door count.
                sql = "SELECT count(DoorID) FROM TDoor WHERE ControlID=@ControlID";
                DataTable dt = DBSys.Query(sql, param).Tables[0];
                // count() returns exactly one row, so Rows[0] is always present. A controller with
                // no doors gives 0.
                re1["DoorNum"] = int.Parse(dt.Rows[0][0].ToString());
                return re1;
            }
            return new Hashtable();
        }

        /// <summary>
        /// Returns the TokenAKSK row with this ID, or an empty Hashtable when there is none.
        /// </summary>
        public static Hashtable GetTokenAKSK(string id)
        {
            string sql = "select * from TokenAKSK  where  ID = @ID";
            Hashtable param = new Hashtable();
            param["ID"] = id;
            ArrayList list= DBSys.Select(sql, param);
            if (list.Count > 0)
            {
                Hashtable re1 = (Hashtable)list[0];
                return re1;
            }
            else return new Hashtable();
        }

        /// <summary>
        /// Lists controllers with netid 0 and the given type. As in Searchs, an empty AreaList or
        /// "0" means no area filter.
        /// </summary>
        public static ArrayList SearchChinaController(string UserID, string type, string AreaList)
        {
            string sql = "select  *,ControlID as id from TControl LEFT OUTER JOIN TArea ON TControl.AreaID = TArea.AreaID \r\n                        where (netid=0) and (type =@Type)";
            if (!String.IsNullOrEmpty(AreaList))
                if (AreaList != "0")
                    sql = sql + " and (TControl.AreaID in(" + AreaList + "))";
            Hashtable param = new Hashtable();
            param["Type"] = type;
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;
        }

        /// <summary>
        /// Searchs the doors.
        /// </summary>
        /// <returns>The doors.</returns>
        /// <param name="AreaSelect">Area select.</param>
        /// <param name="Includedis">Includedis.</param>
        public static ArrayList SearchDoors(APPage page, string AreaSelect, Boolean Includedis, string AreaList)
        {
            // Searches the VDoor view, so each door row also carries its controller's columns,
            // such as Serial and Name, that the key filter below relies on.
            string sql = "select  *,DoorID as id from VDoor where " + DBUtil.GetControllerType();
            if (!String.IsNullOrEmpty(AreaList))
            {
                if (AreaList != "0")
                    sql = sql + " and (VDoor.AreaID in(" + AreaList + "))";
            }
            if (!String.IsNullOrEmpty(AreaSelect))
                sql = sql + " and (VDoor.AreaID in(" + AreaSelect + "))";
            if (!Includedis)
                sql += " and (Enable=0)";

            Hashtable param = null;
            if (!String.IsNullOrEmpty(page.Key))
            {
                param = new Hashtable();
                param["Key"] = page.Key;
                // The three appended fragments form one parenthesised OR group. The opening
                // parenthesis is in this fragment and the closing one in the third, so a key
                // matches DoorName, the controller Serial or the controller Name.
                sql = sql + " and ((DoorName  like  '%' + @Key + '%')";
                sql = sql + " or (Serial  like  '%' + @Key + '%')";
                sql = sql + " or (Name  like  '%' + @Key + '%'))";
            }



            // Sorted by DoorName unless page names another column.
            sql = DBUtil.GetsortOrder(sql, page, "DoorName");
            return DBSys.Select(sql, param);

        }

        public static Hashtable SearchControlDoor(string Serial, string doorAddr)
        {
            // Finds a single door by controller serial and door address on that controller, and
            // returns the first match through DBUtil.GetFirstRec.
            string sql = "select  *,DoorID as id from VDoor where  serial = @Serial and DoorAddress = @DoorAddress and " + DBUtil.GetControllerType();
            Hashtable param = new Hashtable();
            param["Serial"] = Serial;
            param["DoorAddress"] = doorAddr;
            ArrayList reArray = DBSys.Select(sql, param);
            return DBUtil.GetFirstRec(reArray);
        }

        /// <summary>
        /// Loads one door and splits its AlarmMast byte into four booleans. GetAlarmMast is the
        /// reverse step, used when UpdateDoor saves them. For example, AlarmMast 5 gives AlarmMast1
        /// and AlarmMast3 true.
        /// </summary>
        public static Hashtable GetDoor(string id)
        {
            // An empty id becomes "0", so the query still gets a value to bind.
            if (string.IsNullOrEmpty(id)) id = "0";
            string sql = "select *, DoorID as id from VDoor  where  DoorID = @DoorID";
            sql = sql + " and " + DBUtil.GetControllerType();
            Hashtable param = new Hashtable();
            param["DoorID"] = id;
            ArrayList reArray = DBSys.Select(sql, param);
            if (reArray.Count > 0)
            {
                Hashtable ht = (Hashtable)reArray[0];
                int AlarmMast = APExternal.ToInt(ht["AlarmMast"], 0);
                ht["AlarmMast1"] = (AlarmMast & 0x01) == 0x01;
                ht["AlarmMast2"] = (AlarmMast & 0x02) == 0x02;
                ht["AlarmMast3"] = (AlarmMast & 0x04) == 0x04;
                ht["AlarmMast4"] = (AlarmMast & 0x08) == 0x08;
                reArray[0] = ht;
            }
            return DBUtil.GetFirstRec(reArray);

        }

        /// <summary>
        /// Lists all doors of one controller from VDoor. An empty ControlID is replaced by "0".
        /// </summary>
        public static ArrayList GetControlDoor(string ControlID)
        {
            if (string.IsNullOrEmpty(ControlID)) ControlID = "0";
            string sql = "select *, DoorID as id from VDoor  where ControlID = @ControlID";
            sql = sql + " and " + DBUtil.GetControllerType();
            Hashtable param = new Hashtable();
            param["ControlID"] = ControlID;
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;

        }

        /// <summary>
        /// Reads the controller's doors from the MemoryTBHandle.VDoor cache instead of the
        /// database, using the same "0" fallback for an empty id.
        /// </summary>
        public static List<Hashtable> GetMemoryControlDoor(string ControlID)
        {
            if (string.IsNullOrEmpty(ControlID))
            {
                ControlID = "0";
            }
            List<Hashtable> retList = MemoryTBHandle.VDoor.GetVDoorDataTable(ControlID);
            return retList;
        }


        public static ArrayList GetPullControlDoor(string ControlID)
        {

            if (string.IsNullOrEmpty(ControlID)) ControlID = "0";
            // Returns one row per door of the controller, joined with controller columns. The
            // door's AlarmTime and AlarmMast are aliased to DoorAlarmTime and DoorAlarmMast so
            // they do not clash with the controller's AlarmTime and the unprefixed columns.
            string sql = "SELECT t2.OpenTime,CloseOutTime,DoorAlerm2Long,MCardsOpen,MCardsOpenInOut,PassBack,isKQ,t2.AlarmTime AS DoorAlarmTime,t2.AlarmMast AS DoorAlarmMast,t.AlarmTime,fireTime,DuressPIN,t2.DoorAddress,t.LiftDoorJson FROM TControl t JOIN TDoor t2 ON t2.ControlID = t.ControlID WHERE t.ControlID=@ControlID";
            Hashtable param = new Hashtable();
            param["ControlID"] = ControlID;
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;

        }


        /// <summary>
        /// Returns true when some controller already uses this serial. A ControlID above 0 excludes
        /// that controller, so editing controller 7 while keeping its own serial returns false. A
        /// ControlID of 0 or less checks every row. No controller-type filter is applied.
        /// </summary>
        public static Boolean CheckSerial(int ControlID, string Serial)
        {
            string sql = "select ControlID as id from TControl where Serial = @Serial";
            if (ControlID > 0)
            {
                sql = sql + " and ControlID<>" + ControlID.ToString();
            }
            Hashtable param = new Hashtable();
            param["Serial"] = Serial;
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray.Count > 0;
        }


        /// <summary>
        /// Filters time zones by whichever keys are present in data. data itself is passed as the
        /// parameter set, so its keys must use the parameter names key, ControllerID, DoorID, ID
        /// and Deleted. The LEFT JOIN adds the door's DoorAddress, and itx is Item plus one.
        /// </summary>
        public static ArrayList GetDoorTZ(Hashtable data)
        {



            string sql = "select TDoorTime.ControlID, TDoorTime.DoorID,Deleted, Item, DoorTimeName, FrmTime, ToTime, Week1, Week2,Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,TDoorTime.PassBack, [Month], [Group],Item+1 as itx,id,t.DoorAddress from TDoorTime LEFT JOIN TDoor t ON t.DoorID=TDoorTime.DoorID where 1=1";
            // The name filter is added only when "key" is non-empty. A present but empty key is
            // still passed along as an unused parameter.
            if (data.Contains("key") && data["key"].ToString() != "")
            {
                sql = sql + " and (DoorTimeName like  '%' + @key + '%')";
            }
            if (data.Contains("ControllerID"))
                sql += " and TDoorTime.ControlID=@ControllerID";
            if (data.Contains("DoorID"))
                sql += " and TDoorTime.DoorID=@DoorID";
            if (data.Contains("ID"))
                sql += " and id=@ID";
            if (data.Contains("Deleted"))
                sql += " and Deleted=@Deleted";

            // This page object only exists so GetsortOrder can order the rows, by Item unless it
            // says otherwise. Nothing here takes a page of rows from the result.
            APPage page = new APPage("", "", "", "", 0, 100000);
            sql = DBUtil.GetsortOrder(sql, page, "Item");
            return DBSys.Select(sql, data);
        }

        /// <summary>
        /// Se the door TZ.
        /// </summary>
        /// <returns>The door TZ.</returns>
        /// <param name="doorID">Door I.</param>
        public static List<Hashtable> GetDoorTZ(string doorID)
        {
            return MemoryTBHandle.TDoorTime.GetDoorTZ(doorID);
        }
        /// <summary>
        /// Paged list of all door time zones, optionally filtered by name substring. The page is
        /// applied through DBUtil.GetSelectRs after the full query.
        /// </summary>
        private static Hashtable SearchDoorTZs(APPage page)
        {

            string sql = "select ControlID, DoorID,Deleted, Item, DoorTimeName, FrmTime, ToTime, Week1, Week2,Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,PassBack, [Month], [Group],Item+1 as itx,id from TDoorTime where 1=1 ";


            Hashtable param = null;
            if (!String.IsNullOrEmpty(page.Key))
            {
                param = new Hashtable();
                param["Key"] = page.Key;
                sql = sql + " and (DoorTimeName like  '%' + @Key + '%')";
            }
            sql = DBUtil.GetsortOrder(sql, page, "Item");
            ArrayList reArray = DBSys.Select(sql, param);
            return DBUtil.GetSelectRs(reArray, page);
        }

        /// <summary>
        /// Collects the access entries of one employee that apply to a given door. It reads
        /// TEmpAccess rows for the controller, plus any Type 16 rows, and keeps those whose DoorID
        /// and DoorIndex match. For a row with Type "1" and a non-zero AccessNID, it also adds the
        /// matching entries from that access list and the lists nested inside it.
        /// </summary>
        public static ArrayList SelectEmpAcsTZList(string EmployeeID, string ControlID, string DoorID, string Door)
        {

            string sql = "select *,EmpAcsID as id from TEmpAccess where (EmployeeID = @EmployeeID) and ((ControlID=@ControlID) or (type in (16) ))";
            Hashtable param = new Hashtable();
            param["EmployeeID"] = EmployeeID;
            param["ControlID"] = ControlID;
            int AllIndex = 0;
            ArrayList reArray = DBSys.Select(sql, param);
            ArrayList reFArray = new ArrayList();
            int Level = 0;
            for (int i = 0; i < reArray.Count; i++)
            {
                Hashtable ht = (Hashtable)reArray[i];
                AddDefAccess(ht, DoorID, Door, ref AllIndex, ref reFArray);
                //增加默认权限
                if ((ht != null) && (ht["AccessNID"].ToString() != "0") && (ht["Type"].ToString() == "1"))
                {
                    // Level is 0 here, so nested lookups start at depth 1, and SelectAcsTZList
                    // stops descending once depth passes 10.
                    ArrayList reSubArray = SelectAcsTZList(ht["AccessNID"].ToString(), ControlID, DoorID, Door, Level + 1);
                    for (int j = 0, cout = reSubArray.Count; j < cout; j++)
                    {
                        //增加默认权限
                        AddDefAccess((Hashtable)reSubArray[j], DoorID, Door, ref AllIndex, ref reFArray);
                    }
                }
            }
            return reFArray;
        }

        /// <summary>
        /// 增加默认权限
        /// </summary>
        /// <param name="rs"></param>
        /// <param name="DoorID"></param>
        /// <param name="Door"></param>
        /// <param name="AllIndex"></param>
        /// <param name="data"></param>
        public static void AddDefAccess(Hashtable rs, string DoorID, string Door, ref int AllIndex, ref ArrayList data)
        {
            if ((rs != null) && (rs["DoorID"].ToString() == DoorID) && (rs["DoorIndex"].ToString() == Door))
            {
                AllIndex++;
                data.Add(rs);
            }
        }

        /// <summary>
        /// Walks a cached access list and the lists it points to through AccessNID, returning the
        /// entries for the requested door. Each level is one recursive call. Past depth 10 an empty
        /// list is returned, so a chain of AccessNID values that loops back on itself still ends.
        /// For example, A to B to C is read at depths 1, 2 and 3.
        /// </summary>
        public static ArrayList SelectAcsTZList(string AccessID, string ControlID, string DoorID, string Door, int level)
        {
            ArrayList reFArray = new ArrayList();
            if (level > 10) return reFArray;
            else
            {
                int AllIndex = 0;
                ArrayList reArray = MemoryTBHandle.AccessItems.GetCacheAccessItems(AccessID);
                for (int i = 0, count = reArray.Count; i < count; i++)
                {
                    Hashtable ht = (Hashtable)reArray[i];

                    //增加默认权限
                    AddDefAccess(ht, DoorID, Door, ref AllIndex, ref reFArray);
                    // A missing AccessNID becomes "", and only the exact value "0" stops further
                    // descent.
                    string accessNID = APExternal.ToString(ht["AccessNID"], "");
                    if (accessNID != "0")
                    {
                        // The nested results have already been filtered for this door inside the
                        // recursive call. Filtering them again here keeps the same entries.
                        ArrayList reSubArray = SelectAcsTZList(accessNID, ControlID, DoorID, Door, level + 1);
                        for (int j = 0, cout = reSubArray.Count; j < cout; j++)
                        {
                            //增加默认权限
                            AddDefAccess((Hashtable)reSubArray[j], DoorID, Door, ref AllIndex, ref reFArray);
                        }
                    }
                }
                return reFArray;
            }

        }

        /// <summary>
        /// Returns only the time zones of the door that are not marked Deleted.
        /// </summary>
        public static ArrayList SelectDoorTimes(string DoorID)
        {
            string sql = "select * from TDoorTime where Deleted=0 and DoorID = @DoorID";

            Hashtable param = new Hashtable();
            param["DoorID"] = DoorID;
            ArrayList reArray = DBSys.Select(sql, param);
            return reArray;
        }




        public static int InsertHardware(Hashtable Controller)
        {
            // When no id is present, a new GUID is written into the caller's table. The insert
            // itself does not use it, and the int returned is the database identity.
            if (!Controller.Contains("id") || string.IsNullOrEmpty(Controller["id"].ToString()))
            {
                Controller["id"] = Guid.NewGuid().ToString();
            }
            String sql = "insert into TControl(NetID,Name, Serial, Type, Enable, DuressPIN, AreaID,www, IP, port,ConnModel, ByIP, LockEach, fireTime, AlarmTime, AlarmMast, [Group],IsPullCmd,TimeTamp,DoorOpen,FuntionMast,is16,OpenTime,CloseTime,FloorDelay,OtherFunction,ICisST,CardsOpenInOut,CaptureDeviceID,LiftDoorJson,IsReader,DeviceKey) values(0, @Name, @Serial, @Type, @Enable, @DuressPIN, @AreaID,'', @IP, @port,@ConnModel, @ByIP,@LockEach,@fireTime, @AlarmTime, 0, @Group,@IsPullCmd,@TimeTamp,@DoorOpen,@FuntionMast,@is16,@OpenTime,@CloseTime,@FloorDelay,@OtherFunction,@ICisST,@CardsOpenInOut,@CaptureDeviceID,@LiftDoorJson,@IsReader,@DeviceKey) select @@IDENTITY";

            Hashtable ht = new Hashtable();
            ht["Name"] = Controller["Name"];
            ht["Serial"] = Controller["Serial"];
            ht["Type"] = Controller["Type"];
            ht["Enable"] = Controller["Enable"];
            ht["DuressPIN"] = Controller["DuressPIN"];
            ht["IP"] = Controller["IP"];
            ht["port"] = Controller["port"];
            ht["AreaID"] = Controller["AreaID"];
            ht["ByIP"] = true;
            ht["ConnModel"] = Controller["ConnModel"];
            ht["LockEach"] = Controller["LockEach"];
            ht["AlarmTime"] = Controller["AlarmTime"];
            ht["fireTime"] = Controller["fireTime"];
            ht["Group"] = Controller["Group"];
            ht["IsPullCmd"] = Controller["IsPullCmd"];
            // TimeTamp is set to the current time in AcsTime.TimeLongFormat.
            ht["TimeTamp"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            ht["IsReader"] = Controller["IsReader"];//读卡器 如果为1 代表绑定的是读卡器 0 绑定的是门禁
            ht["DeviceKey"] = APExternal.ToString(Controller["DeviceKey"], "");
            // Optional fields fall back to defaults: CardsOpenInOut 1, CaptureDeviceID 0,
            // DeviceKey an empty string.
            ht["CardsOpenInOut"] = APExternal.ToInt(Controller["CardsOpenInOut"], 1);
            ht["CaptureDeviceID"] = APExternal.ToInt(Controller["CaptureDeviceID"], 0);
            int id = DBSys.ExecuteWithid(sql, ht);

            return id;
        }

        /// <summary>
        /// Inserts one door for controller hardwareid and returns its identity. Only DoorName and
        /// DoorAddress come from the caller. Open time and close-out time come from configuration,
        /// and every other column is fixed: PassBack and isKQ true, DoorEnable false, AlarmMast 0,
        /// AlarmTime 10.
        /// </summary>
        public static int InsertDoor(int hardwareid, Hashtable Controller, APControl aPControl)
        {
            String sql = "insert into TDoor(ControlID, DoorName,DoorAddress, OpenTime, CloseOutTime, DoorAlerm2Long, \r\n                            PassBack, DoorEnable, AlarmMast, AlarmTime, isKQ, MCardsOpen, MCardsOpenInOut) \r\n                            values(@ControlID, @DoorName,@DoorAddress, @OpenTime, @CloseOutTime, @DoorAlerm2Long,\r\n                            @PassBack, @DoorEnable, @AlarmMast, @AlarmTime, @isKQ, @MCardsOpen, @MCardsOpenInOut)\r\n                            select @@IDENTITY";

            Hashtable ht = new Hashtable();
            int opentime = GetOpenDoorTime(aPControl.hardwareType.GetControlType());
            // A configured open time outside 0 to 65535 is replaced by 5.
            if (opentime > 65535 || opentime < 0)
            {
                opentime = 5;
            }
            Hashtable controllerCloseOutTime = GlobalAPConfig.CloseOutTime.GetData();
            int closeOutTime = APExternal.ToInt(controllerCloseOutTime["times"].ToString(), 0);
            // A configured close-out time outside 0 to 255 is replaced by 10, and a value that
            // cannot be converted counts as 0.
            if (closeOutTime > 255 || closeOutTime < 0)
            {
                closeOutTime = 10;
            }
            ht["ControlID"] = hardwareid;
            ht["DoorName"] = Controller["DoorName"];
            ht["DoorAddress"] = Controller["DoorAddress"];
            ht["OpenTime"] = opentime;
            ht["CloseOutTime"] = closeOutTime;
            ht["DoorAlerm2Long"] = false;
            ht["PassBack"] = true;
            ht["DoorEnable"] = false;
            ht["AlarmMast"] = 0;
            ht["AlarmTime"] = 10;
            ht["isKQ"] = true;
            ht["MCardsOpen"] = 0;
            ht["MCardsOpenInOut"] = 0;

            return DBSys.ExecuteWithid(sql, ht);
        }


        /// <summary>
        /// Gets the type of the open door time by control.
        /// </summary>
        /// <returns>The open door time by control type.</returns>
        /// <param name="type">Type.</param>
        public static Int32 GetOpenDoorTime(Byte type)
        {
            switch (type)
            {
                case 0: return GlobalAPConfig.DefaultOpenTime.DataModel.Door1;
                case 1: return GlobalAPConfig.DefaultOpenTime.DataModel.Door2;
                case 2: return GlobalAPConfig.DefaultOpenTime.DataModel.Door4;
                case 10: return GlobalAPConfig.DefaultOpenTime.DataModel.Gate;
                case 16: return GlobalAPConfig.DefaultOpenTime.DataModel.Http;
                case 5: return GlobalAPConfig.DefaultOpenTime.DataModel.Lift;

                case 19:
                case 38: return GlobalAPConfig.DefaultOpenTime.DataModel.Gate;
                default: return 5;
            }
        }


        /// <summary>
        /// Saves the editable fields of one door. Door["id"] becomes the DoorID key, and the four
        /// AlarmMast flags are packed back into one byte.
        /// </summary>
        public static void UpdateDoor(Hashtable Door)
        {
            String sql = "update TDoor set DoorName=@DoorName, OpenTime=@OpenTime, CloseOutTime=@CloseOutTime, \r\n                            DoorAlerm2Long=@DoorAlerm2Long, PassBack=@PassBack, AlarmMast=@AlarmMast, AlarmTime=@AlarmTime, \r\n                            isKQ=@isKQ, MCardsOpen=@MCardsOpen,MCardsOpenInOut=@MCardsOpenInOut where DoorID=@DoorID ";

            Hashtable ht = new Hashtable();
            ht["DoorName"] = Door["DoorName"];
            ht["OpenTime"] = Door["OpenTime"];
            ht["CloseOutTime"] = Door["CloseOutTime"];
            ht["DoorAlerm2Long"] = Door["DoorAlerm2Long"];
            ht["PassBack"] = Door["PassBack"];
            ht["AlarmMast"] = GetAlarmMast(Door);
            ht["AlarmTime"] = Door["AlarmTime"];
            ht["isKQ"] = Door["isKQ"];
            ht["MCardsOpen"] = Door["MCardsOpen"];
            ht["MCardsOpenInOut"] = Door["MCardsOpenInOut"];
            ht["DoorID"] = Door["id"];

            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// Packs the four boolean flags into the low four bits. For example, AlarmMast1 and
        /// AlarmMast3 set give 0x01 | 0x04 = 5, which GetDoor turns back into the same flags.
        /// </summary>
        static Byte GetAlarmMast(Hashtable data)
        {
            Byte AlarmMast = 0;
            if (APExternal.ToBoolean(data["AlarmMast1"])) AlarmMast |= 0x01;
            if (APExternal.ToBoolean(data["AlarmMast2"])) AlarmMast |= 0x02;
            if (APExternal.ToBoolean(data["AlarmMast3"])) AlarmMast |= 0x04;
            if (APExternal.ToBoolean(data["AlarmMast4"])) AlarmMast |= 0x08;
            return AlarmMast;
        }
        /// <summary>
        /// Inserts one time zone for a door that covers 00:00:00 to 23:59:59 on all seven weekdays
        /// and holidays. Index 0 is stored as active and any other index as Deleted.
        /// </summary>
        public static int InsertDoorTz(int hardwareid, int doorid, int index)
        {

            Hashtable ht = new Hashtable();
            ht["ControlID"] = hardwareid;
            ht["DoorID"] = doorid;
            ht["FrmTime"] = Convert.ToDateTime("00:00:00");
            ht["ToTime"] = Convert.ToDateTime("23:59:59");
            ht["Week1"] = true;
            ht["Week2"] = true;
            ht["Week3"] = true;
            ht["Week4"] = true;
            ht["Week5"] = true;
            ht["Week6"] = true;
            ht["Week7"] = true;
            ht["Holiday"] = true;
            ht["Indetify"] = 0;
            ht["EndDate"] = Convert.ToDateTime("2000.01.01");
            ht["PassBack"] = false;
            ht["Month"] = 0;
            ht["Group"] = 0;
            ClassLan lang = new ClassLan("DALHardware");
            // The name is the localized DoorTimeName prefix followed by index plus one, so index 2
            // gets the prefix followed by "3".
            ht["DoorTimeName"] = lang.GetValue("DoorTimeName", "") + (index + 1).ToString();
            ht["Item"] = index;
            ht["Deleted"] = index != 0;
            // ht is new here, so this check passes and a fresh GUID is assigned.
            if (!ht.Contains("id") || string.IsNullOrEmpty(ht["id"].ToString()))
            {
                String id = Guid.NewGuid().ToString();
                ht["id"] = id;
            }
            string sql = @"insert into TDoorTime(ControlID, DoorID,Deleted, Item, DoorTimeName, FrmTime, ToTime, Week1, Week2,
                        Week3, Week4, Week5, Week6, Week7, Holiday, Indetify, EndDate,PassBack, [Month], [Group])
                        values(@ControlID, @DoorID,@Deleted, @Item, @DoorTimeName, @FrmTime, @ToTime, @Week1, @Week2,
                        @Week3, @Week4, @Week5, @Week6, @Week7, @Holiday, @Indetify, @EndDate,@PassBack, @Month, @Group)";
            return DBSys.ExecuteWithid(sql, ht);

        }



        /// <summary>
        /// Updates the hardware.
        /// </summary>
        /// <param name="Controller">Controller.</param>
        public static void UpdateHardware(Hashtable Controller)
        {
            String sql = @"update TControl set Name=@Name, Serial=@Serial, 
                            Enable=@Enable, IP=@IP, port=@port, ConnModel=@ConnModel, 
                            AreaID=@AreaID,IsPullCmd=@IsPullCmd,CardsOpenInOut=@CardsOpenInOut,CaptureDeviceID=@CaptureDeviceID,IsReader=@IsReader,DeviceKey=@DeviceKey where ControlID=@ControlID ";

            Hashtable ht = new Hashtable();
            ht["Name"] = Controller["Name"];
            ht["Serial"] = Controller["Serial"];
            ht["Enable"] = Controller["Enable"];
            ht["IP"] = Controller["IP"];
            ht["ConnModel"] = Controller["ConnModel"];
            ht["port"] = Controller["port"];
            ht["AreaID"] = Controller["AreaID"];
            ht["ControlID"] = Controller["id"];
            ht["IsPullCmd"] = Controller["IsPullCmd"];
            ht["CardsOpenInOut"] = APExternal.ToInt(Controller["CardsOpenInOut"], 1);
            ht["CaptureDeviceID"] = APExternal.ToInt(Controller["CaptureDeviceID"], 0);
            ht["IsReader"] = APExternal.ToInt(Controller["IsReader"], 0);//读卡器 如果为1 代表绑定的是读卡器 0 绑定的是门禁
            ht["DeviceKey"] = APExternal.ToString(Controller["DeviceKey"],"");
            DBSys.Execute(sql, ht);

        }


        /// <summary>
        /// 梯控参数
        /// </summary>
        /// <param name="Controller"></param>
        public static void EditParam(Hashtable Controller)
        {
            String sql = @"update TControl set DuressPIN=@DuressPIN, LockEach=@LockEach, AlarmTime=@AlarmTime,
                            fireTime=@fireTime,[Group]=@Group  where ControlID=@ControlID ";

            Hashtable ht = new Hashtable();
            ht["DuressPIN"] = Controller["DuressPIN"];
            ht["LockEach"] = DBUtil.List2Bit(APExternal.ToString(Controller["LockEach"],""));
            ht["AlarmTime"] = Controller["AlarmTime"];
            ht["fireTime"] = Controller["fireTime"];
            ht["Group"] = Controller["Group"];
            ht["ControlID"] = Controller["id"];

            DBSys.Execute(sql, ht);

        }
        /// <summary>
        /// 梯控设置参数
        /// </summary>
        /// <param name="Controller"></param>
        public static void EditLiftParam(Hashtable Controller)
        {
            String sql = @"UPDATE TControl SET AlarmMast=@AlarmMast,[Group]=@Group,is16=@is16,DuressPIN=@DuressPIN,
OpenTime=@OpenTime,FloorDelay=@FloorDelay,[OutPut]=@OutPut,LiftDoorJson=@LiftDoorJson WHERE ControlID=@ControlID ";

            Hashtable ht = new Hashtable();
            ht["AlarmMast"] = Controller["AlarmMast"];
            ht["Group"] = Controller["Group"];
            ht["is16"] = Controller["is16"];
            ht["DuressPIN"] = APExternal.ToString(Controller["DuressPIN"],"");
            ht["OpenTime"] = Controller["OpenTime"];
            ht["FloorDelay"] = Controller["FloorDelay"];
            ht["OutPut"] = Controller["OutPut"];
            ht["LiftDoorJson"] = APExternal.ToString(Controller["LiftDoorJson"],"");
            ht["ControlID"] = Controller["id"];
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// 摩尔斯设置参数
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="json"></param>
        public static void EditMFDParam(String ControlID, string json)
        {
            String sql = @"UPDATE TControl SET ObjectParameter = @ObjectParameter WHERE ControlID=@ControlID";

            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            ht["ObjectParameter"] = json;
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// Updates the door TZ.
        /// </summary>
        /// <param name="DoorTZ">Door TZ.</param>
        public static void UpdateDoorTZ(Hashtable DoorTZ)
        {
            String sql = @"update TDoorTime set DoorTimeName=@DoorTimeName, Deleted=@Deleted, FrmTime=@FrmTime,
                        ToTime=@ToTime, Week1=@Week1,Week2=@Week2,Week3=@Week3, Week4=@Week4,Week5=@Week5,
                        Week6=@Week6,Week7=@Week7,Holiday=@Holiday,Indetify=@Indetify, EndDate=@EndDate,
                        PassBack=@PassBack, [Month]=@Month,[Group]=@Group where ID=@ID ";

            Hashtable ht = new Hashtable();
            ht["DoorTimeName"] = DoorTZ["DoorTimeName"];
            ht["FrmTime"] = DoorTZ["FrmTime"];
            ht["ToTime"] = DoorTZ["ToTime"];
            ht["Deleted"] = DoorTZ["Deleted"];
            ht["Week1"] = DoorTZ["Week1"];
            ht["Week2"] = DoorTZ["Week2"];
            ht["Week3"] = DoorTZ["Week3"];
            ht["Week4"] = DoorTZ["Week4"];
            ht["Week5"] = DoorTZ["Week5"];
            ht["Week6"] = DoorTZ["Week6"];
            ht["Week7"] = DoorTZ["Week7"];
            ht["Holiday"] = DoorTZ["Holiday"];
            ht["Indetify"] = DoorTZ["Indetify"];
            ht["EndDate"] = DoorTZ["EndDate"];
            ht["PassBack"] = DoorTZ["PassBack"];
            ht["Month"] = DoorTZ["Month"];
            ht["Group"] = DoorTZ["Group"];
            ht["ID"] = DoorTZ["id"];

            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// Deletes the controller row by serial only. Its doors, time zones and access items are
        /// removed through RemoveDoor, keyed by ControlID.
        /// </summary>
        public static void RemoveHardware(string Serial)
        {
            string sql = "delete TControl where Serial=@Serial";
            Hashtable ht = new Hashtable();
            ht["Serial"] = Serial;
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// RemoveDoorTz must run first: its time-zone delete finds rows through the TDoor rows of
        /// this controller, and those are gone after the delete below.
        /// </summary>
        public static void RemoveDoor(string ControlID)
        {
            RemoveDoorTz(ControlID);
            string sql = "delete TDoor where ControlID=@ControlID";
            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// Removes the controller's access items through DALAccess, then deletes every time zone of
        /// every door that belongs to the controller.
        /// </summary>
        public static void RemoveDoorTz(string ControlID)
        {
            //time 时区和权限组的时区
            DALAccess.DeleteAccessItemByCId(ControlID);


            //先删除时区
            string sql = "delete TDoorTime where DoorID in (select DoorID from TDoor where ControlID=@ControlID)";
            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            DBSys.Execute(sql, ht);
        }


        /// <summary>
        /// Gets the ESD set values.
        /// </summary>
        /// <param name="ControlID">Controller id.</param>
        public static string GetControESDSetValues(string ControlID)
        {
            string sql = "SELECT t.ESDSetValues FROM TControl t WHERE t.ControlID=@ControlID";
            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            ArrayList list = DBSys.Select(sql, ht);
            return APExternal.ToString((list[0] as Hashtable)["ESDSetValues"], "");
        }

        /// <summary>
        /// 静电控制器配置
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="EsdData"></param>
        public static void ControESDSetValues(string ControlID, string EsdData)
        {
            String sql = @"UPDATE TControl SET ESDSetValues = @ESDSetValues WHERE ControlID=@ControlID";

            Hashtable ht = new Hashtable();
            ht["ControlID"] = ControlID;
            ht["ESDSetValues"] = EsdData;
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// QUE快速豁出所有控制器ID和序列号
        /// </summary>
        public static ArrayList QueryALLControl()
        {
            string sql = "SELECT ControlID ,Serial FROM TControl where " + DBUtil.GetControllerType() + " and Type NOT IN(16,17)";

            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }

        /// <summary>
        /// 添加华视采集器到数据库
        /// </summary>
        /// <param name="json">Json.</param>
        public static bool AddControlByChinaCollect(string json)
        {
            try
            {
                Hashtable ht = APJson.JsonToModel<Hashtable>(json);
                string controlID = APExternal.ToString(ht["ControlID"], "");
                if (controlID != "")
                {
                    //先查询是否存在这条记录

                    string sqlCheck = "select * from TCollectControl where ControlID=@ControlID";
                    Hashtable param = new Hashtable();
                    param["ControlID"] = controlID;
                    ArrayList list = DBSys.Select(sqlCheck, param);
                    if (list.Count > 0)
                    {
                        return true;
                    }

                    string sql = $" insert into TCollectControl (ControlID,Serial,Name,IP,Type) values (@ControlID,@Serial,@Name,@IP,@Type)";
                    return DBSys.Execute(sql, ht);
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// QUE快速豁出所有控制器ID和序列号
        /// </summary>
        public static ArrayList QueryALLCollectControl()
        {
            string sql = "SELECT * from TCollectControl";

            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }

        /// <summary>
        /// 删除采集器
        /// </summary>
        public static bool DeleteCollectControl(string id)
        {
            try
            {
                string sql = "delete from TCollectControl where ControlID=@ControlID";
                Hashtable param = new Hashtable();
                param["ControlID"] = id;
                bool reArray = DBSys.Execute(sql, param);
                return reArray;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取门禁控制器剔除选中控制ID的信息
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAreaControl(int ControlID, int AreaID)
        {

            string sql = "SELECT ControlID FROM TControl WHERE ControlID<>" + ControlID.ToString() + " AND AreaID=" + AreaID.ToString() + "";
            DataTable table = DBSys.QueryDataTable(sql);
            return table;
        }

        /// <summary>
        /// 获取门禁控制器剔除选中控制ID的信息(门禁控制器信息同步专用)
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAreaControl(int ControlID)
        {
            string sql = "SELECT ControlID FROM TControl WHERE ControlID<>" + ControlID.ToString() + "";
            DataTable table = DBSys.QueryDataTable(sql);
            return table;
        }

        /// <summary>
        /// 插入控制器相关信息到数据库门禁控制器信息同步
        /// </summary>
        /// <returns></returns>
        public static bool InsertControlInfoToTable(Hashtable hs)
        {
            string sql = "insert into GScontrolUpload (ControlID,Serial,operflag,devicename) values (@ControlID,@Serial,@operflag,@devicename)";

            bool reArray = DBSys.Execute(sql, hs);
            return reArray;
        }

        /// <summary>
        /// 插入控制器相关信息到数据库门禁控制器信息同步
        /// </summary>
        /// <returns></returns>

        public static bool UpdateControlInfoToTable(Hashtable hs)
        {
            string sql = "insert into GScontrolUpload (ControlID,Serial,operflag,devicename) values (@ControlID,@Serial,@operflag,@devicename)";

            bool reArray = DBSys.Execute(sql, hs);
            return reArray;
        }

        /// <summary>
        /// 添加需要上传在线状态的控制器到数据库
        /// </summary>
        /// <param name="json">Json.</param>
        public static bool AddUploadDeviceStatusControl(string json)
        {
            try
            {
                Hashtable ht = APJson.JsonToModel<Hashtable>(json);
                string controlID = APExternal.ToString(ht["ControlID"], "");
                if (controlID != "")
                {
                    //先查询是否存在这条记录

                    string sqlCheck = "select * from UploadDeviceStatusControl where ControlID=@ControlID";
                    Hashtable param = new Hashtable();
                    param["ControlID"] = controlID;
                    ArrayList list = DBSys.Select(sqlCheck, param);
                    if (list.Count > 0)
                    {
                        return true;
                    }

                    string sql = $" insert into UploadDeviceStatusControl (ControlID,Serial,Name,IP,Type) values (@ControlID,@Serial,@Name,@IP,@Type)";
                    return DBSys.Execute(sql, ht);
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// QUE快速豁出所有需要上传状态的控制器ID和序列号
        /// </summary>
        public static ArrayList QueryALLUploadDeviceStatusControl()
        {
            string sql = "SELECT * from UploadDeviceStatusControl";

            ArrayList reArray = DBSys.Select(sql, null);
            return reArray;
        }



        /// <summary>
        /// QUE快速豁出所有需要上传的控制器
        /// </summary>
        public static DataTable QueryALLUploadDeviceStatusControlDataTable()
        {
            string sql = "SELECT * from UploadDeviceStatusControl";


            DataTable reArray = DBSys.QueryDataTable(sql);
            return reArray;
        }

        /// <summary>
        /// 删除需要上传的控制
        /// </summary>
        public static bool DeleteUploadDeviceStatusControl(string id)
        {
            try
            {
                string sql = "delete from UploadDeviceStatusControl where ControlID=@ControlID";
                Hashtable param = new Hashtable();
                param["ControlID"] = id;
                bool reArray = DBSys.Execute(sql, param);
                return reArray;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
