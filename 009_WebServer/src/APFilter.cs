/*
 * Decides whether a card event passes a user's saved filter, stores those filters in TUserMap, and
 * builds the pick lists a filter editor shows. A saved filter is an encoded hashtable keyed by
 * Emp, Control, Door, Dept, Job or EventType, and each value is read as a comma list of IDs with
 * its outer brackets trimmed. SaveFilter finds or creates the TUserMap row, merges one field into
 * its Filter text through SaveFilterItem, then notifies the mediator. The page-based GetFilter
 * reads that text back, and GetFilterData turns one field's list into an in or not in clause, so a
 * page can show either the chosen items or the remaining ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace WebServer
{
    /// <summary>
    /// 事件和摄像处理过滤器
    /// </summary>
    public class APFilter
    {
        protected Mediator mediator;
        /// <summary>
        /// Maps each filter key to the ID column it restricts; EventType is accepted by Filter but
        /// has no entry here.
        /// </summary>
        private Hashtable m_filter;

        public APFilter(Mediator mediator)
        {
            m_filter = new Hashtable();
            m_filter.Add("Emp", "EmployeeID");
            m_filter.Add("Control", "ControlID");
            m_filter.Add("Door", "DoorID");
            m_filter.Add("Job", "JobID");
            m_filter.Add("Dept", "DeptID");

            this.mediator = mediator;
        }

        /// <summary>
        /// Returns the same table instance, so a caller that changes it changes this filter's map.
        /// </summary>
        public Hashtable GetFilterHash()
        {
            return m_filter;
        }


        /// <summary>
        /// Returns true when the event passes: every criterion that has a non-empty list must
        /// contain the event's value. Example: with {"Door":"[3,5]"}, an event on door 5 returns
        /// true and one on door 7 returns false. Criteria that are absent or empty are ignored.
        /// </summary>
        public bool Filter(string filter, RAcsEvent Data)
        {
            try
            {
                Hashtable args = APExternal.ToHashtable(filter);
                // Each FilterHandle call is true only when its list is non-empty and lacks the
                // event's value, so OR-ing them marks a rejection by any single field.
                bool Val = FilterHandle(APExternal.ToString(args["Emp"], ""), Data.Emp.EmployeeID.ToString());
                Val |= FilterHandle(APExternal.ToString(args["Control"], ""), Data.ControlID);
                Val |= FilterHandle(APExternal.ToString(args["Door"], ""), Data.DoorID);
                Val |= FilterHandle(APExternal.ToString(args["Dept"], ""), Data.Emp.DeptID.ToString());
                Val |= FilterHandle(APExternal.ToString(args["Job"], ""), Data.Emp.JobID.ToString());
                Val |= FilterHandle(APExternal.ToString(args["EventType"], ""), Data.EventType.ToString());
                return !Val;
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("Filter:" + ex);
                // A parse failure or a missing Emp on the event rejects the event rather than
                // letting it through.
                return false;
            }
        }

        /// <summary>
        /// Returns false both for an empty list and for a match, and true only for a non-empty list
        /// with no match. IDs are compared as exact strings, so " 5" does not equal "5".
        /// </summary>
        private bool FilterHandle(string filterVlaue, string whereID)
        {
            string[] array = GetFilters(filterVlaue);
            // Split always yields at least one element, and an empty filter gives [""]; only the
            // first entry is checked, so "[,3]" also counts as empty.
            if (array[0].ToString() != "")
            {
                foreach (string str in array)
                {
                    bool result = str == whereID;
                    if (result)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes all leading '[' and trailing ']' characters before splitting on commas; entries
        /// are not trimmed.
        /// </summary>
        private string[] GetFilters(string filterVlaue)
        {
            filterVlaue = filterVlaue.TrimStart('[');
            filterVlaue = filterVlaue.TrimEnd(']');
            string[] array = filterVlaue.Split(',');
            return array;
        }

        public string GetFilter(APPage page, string id, string type, bool selected)
        {
            return "";
        }
        /// <summary>
        /// Writes one field of a user's filter. Either EventType (a map type) or Id (a TUserMap row
        /// id) selects the row, and returns at once when both are empty. A non-live map type with
        /// no row gets a new row holding just this field, and the method returns without notifying
        /// the mediator. Otherwise the row's Filter text is merged, stored, and pushed to the
        /// mediator.
        /// </summary>
        public virtual void SaveFilter(string userid, object EventType, object Id, object Filter,string Field)
        {
            string _EventType = APExternal.ToString(EventType,"");
            string _Id = APExternal.ToString(Id,"");
            string _Filter = APExternal.ToString(Filter,"");
            string _Field = APExternal.ToString(Field,"");
            if (_EventType == "" && _Id == "") return;
            Hashtable oneFilter;
            if (_EventType != "")
            {
                //如果是设备摄像头，新电脑如果查询不到数据，则新创建
                oneFilter = GetOneUserFilter(userid, _EventType);
                // For a non-live map type, the first save only inserts the row, and the else
                // branch is then reached on later saves.
                if (oneFilter.Count == 0 && _EventType != "live")
                {
                    //使用 Encode方法,这个方法里存在编码操作，如果是"=="就会发生编码
                    Hashtable filter = new Hashtable();
                    filter[_Field] = _Filter;
                    string strfilter = APExternal.Encode(filter);
                    DALMapItem.AddFilter(userid, "", _EventType, "", strfilter);
                    return;
                }
                else if (_EventType == "live" && oneFilter.Count == 0)
                {
                    Hashtable filter = new Hashtable();
                    filter[_Field] = _Filter;
                    string strfilter = APExternal.Encode(filter);
                    // The id returned by AddFilter is used to reload the new row, so the merge
                    // below rewrites the same single field onto it.
                    _Id = DALMapItem.AddFilter(userid, "", _EventType, "", strfilter);
                    oneFilter = GetOneFilter(_Id);
                }
                else if (_EventType == "live" && oneFilter.Count != 0)
                {
                    // For live, an existing row is looked up by MapType alone, not by user, so the
                    // first live row in the table is the one updated.
                    oneFilter = GetMapTypeOneFilter(_EventType);
                    _Id = APExternal.ToString(oneFilter["id"], "");
                }
                else
                {
                    _Id = APExternal.ToString(oneFilter["id"], "");
                }

            }
            else
            {
                // Without a map type, Id must name an existing row; otherwise oldFilter is read
                // from an empty record.
                oneFilter = GetOneFilter(_Id);
            }

            string oldFilter = APExternal.ToString(oneFilter["Filter"], "");
            // Other fields in the stored filter are kept, and only _Field is replaced.
            SaveFilterItem(oldFilter, _Id, _Filter, _Field);
            // Runs after the database update, so the mediator is told about the value that was
            // stored.
            mediator.UpdateRealFilter(userid, _Id, _Filter, _Field);
            if (_EventType == "live")
            {
                // Only live filters trigger the LoadMMapFilter refresh.
                WebServer.CardEventRecord.CardEventUIMessage.LoadMMapFilter();
            }
        }

        /// <summary>
        /// Parses the old filter text into a hashtable, sets or replaces one field, re-encodes the
        /// whole table, and writes it back with a parameterised update on the row's id.
        /// </summary>
        private static void SaveFilterItem(string oldFilter, string id, string filter, string field)
        {
            string newFilter = oldFilter;
            Hashtable data = APExternal.ToHashtable(newFilter);
            data[field] = filter;
            string sql = "update TUserMap set Filter=@Filter where id=@id";
            Hashtable args1 = new Hashtable();
            string strFilter = APExternal.Encode(data);
            args1["id"] = id;
            args1["Filter"] = strFilter;
            DBSys.Execute(sql, args1);
        }

        /// <summary>
        /// Appends up to three fragments to sql, which must already end in a condition: an id list
        /// clause, the caller's key fragment, and an order by. With selected set, it returns only
        /// the rows whose idfield is in selstr, or an empty list when selstr holds no IDs.
        /// Otherwise it excludes those IDs.
        /// </summary>
        public virtual ArrayList GetFilterData(string idfield, string sql, string key, string selstr, bool selected, string sortField, string sortOrder)
        {
            if (!string.IsNullOrEmpty(selstr))
            {
                // Example: "[3, '7',x]" becomes "3,7", giving " and (JobID in(3,7))" when idfield
                // is JobID.
                selstr = ToIdList(selstr);
            }
            if (selected)
            {
                // Checked after normalising, so a list with no parsable IDs also yields an empty
                // result in selected mode.
                if (!string.IsNullOrEmpty(selstr))
                {
                    sql = sql + " and (" + idfield + " in(" + selstr + "))";
                }
                else return new ArrayList();
            }
            else
            {
                if (!string.IsNullOrEmpty(selstr))
                {
                    sql = sql + " and (" + idfield + " not in(" + selstr + "))";
                }
            }
            // key must be a ready SQL fragment beginning with " and"; the page-based GetFilter
            // builds it.
            if (!string.IsNullOrEmpty(key)) sql += key;
            if (!string.IsNullOrEmpty(sortField) && IsSafeSortField(sortField))
            {
                // Any order other than "desc" (including null) becomes "asc".
                if (sortOrder != "desc") sortOrder = "asc";
                sql = sql + " order by " + sortField + " " + sortOrder;
            }
            ArrayList rec = DBSys.Select(sql,null);
            return rec;
        }

        /// <summary>
        /// 排序字段只允许字母、数字、下划线、点、方括号、逗号和空格
        /// </summary>
        private static bool IsSafeSortField(string sortField)
        {
            // Rejects the sort field on the first character outside letters, digits, '_', '.',
            // '[', ']', ',' and space; a rejected field just drops the order by.
            foreach (char ch in sortField)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '.' && ch != '[' && ch != ']' && ch != ',' && ch != ' ')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 把逗号分隔的编号列表整理为只含整数的列表
        /// </summary>
        private static string ToIdList(string selstr)
        {
            // Strips brackets, spaces and quote characters from each comma part and keeps only
            // those parsing as a long with invariant culture. Example: "[\"12\", \"4a\"]" becomes
            // "12"; if nothing parses the result is "".
            List<string> ids = new List<string>();
            foreach (string part in selstr.Split(','))
            {
                long id;
                if (long.TryParse(part.Trim('[', ']', ' ', '\'', '"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                {
                    ids.Add(id.ToString(CultureInfo.InvariantCulture));
                }
            }
            return string.Join(",", ids);
        }

        /// <summary>
        /// 转义 like 查询中的单引号
        /// </summary>
        private static string EscapeKey(string key)
        {
            // Doubles single quotes so the search text stays inside the quoted like pattern.
            return key.Replace("'", "''");
        }

        /// <summary>
        /// Extracts one field's ID list from encoded filter text and re-serialises it with
        /// ObjToStr; an absent or empty field gives "".
        /// </summary>
        public string GetFieldFilter(string filter, string field)
        {
            Hashtable data = APExternal.ToHashtable(filter);
            string _filter = APExternal.ToString(data[field], "");
            ArrayList array = APExternal.ToArrayList(_filter);
            if (array.Count > 0) return APExternal.ObjToStr(array);
            else return "";
        }


        /// <summary>
        /// A non-empty type selects the user's row for that map type; otherwise the row id is used.
        /// Returns the raw Filter text, or "" when it is absent.
        /// </summary>
        public string GetFilter(string userid, string type, string id)
        {
            Hashtable filter;

            if (!string.IsNullOrEmpty(type))
                filter = GetOneUserFilter(userid, type);
            else filter = GetOneFilter(id);
            return APExternal.ToString(filter["Filter"], "");
        }
        /// <summary>
        /// Only the first matching row is used.
        /// </summary>
        private static Hashtable GetOneFilter(string id)
        {
            ArrayList _table;
            string sql = "select id, Filter from TUserMap where id=@id";
            Hashtable args1 = new Hashtable();
            args1["id"] = id;
            _table = DBSys.Select(sql,args1);
            return DBUtil.GetFirstRec(_table);
        }
        /// <summary>
        /// Matches on map type only, across all users, and takes the first row.
        /// </summary>
        public static Hashtable GetMapTypeOneFilter(string MapType)
        {
            ArrayList _table;
            string sql = "select id, Filter from TUserMap where MapType=@MapType";
            Hashtable args1 = new Hashtable();
            args1["MapType"] = MapType;
            _table = DBSys.Select(sql, args1);
            return DBUtil.GetFirstRec(_table);
        }
        /// <summary>
        /// SaveFilter treats a result with Count 0 as "no row yet" for this user and map type.
        /// </summary>
        public Hashtable GetOneUserFilter(string UserID, string MapType)
        {
            ArrayList _table;
            string sql = "select id,Filter from TUserMap where UserID=@UserID and MapType=@MapType ";
            Hashtable args1 = new Hashtable();
            args1["UserID"] = UserID;
            args1["MapType"] = MapType;
            _table = DBSys.Select(sql, args1);
            return DBUtil.GetFirstRec(_table);
        }
        /// <summary>
        /// Parses value into a list and reports whether id occurs in it via ScanInArray.
        /// </summary>
        private static bool CheckOneFilter(string id, string value)
        {
            ArrayList list = APExternal.ToArrayList(value);
            return AcsSystem.APSystem.ScanInArray(list, id);
        }

        /// <summary>
        /// Builds the list for one filter field's picker: with Selected, the items already in the
        /// saved filter; otherwise the items not yet in it. It returns encoded rows, except Dept (a
        /// comma list of ids under "data") and unselected Emp (a paged record set). An unknown
        /// objType, empty EventType and Id, or any exception gives "".
        /// </summary>
        public string GetFilter(APPage page,object EventType, object Id, string objType, bool Selected)
        {
            string _EventType = APExternal.ToString(EventType,"");
            string _Id = APExternal.ToString(Id,"");
            if (_EventType == "" && _Id == "") return "";
            string str = ""; ;
            try
            {
                string oldFilter = GetFilter(page.Userid, _EventType, _Id);
                // filter is this field's saved ID list and becomes GetFilterData's selstr.
                string filter = GetFieldFilter(oldFilter, objType);
                switch (objType)
                {
                    case "Job":
                        {
                            string sql = "select JobName,jobID as id from TJob where(JobID > 0)";
                            if (!string.IsNullOrEmpty(page.Key))
                                page.Key = " and ( JobName like '%" + EscapeKey(page.Key) + "%'\n)";
                            ArrayList rec = GetFilterData("JobID", 
                                sql, page.Key,filter, Selected, page.Sortfield, page.Sortorder);
                            str = APExternal.Encode(rec);
                        }
                        break;
                    case "EventType":
                        {
                            string sql = "select Event,EventID as id from TEventType where(1=1)";
                            if (!string.IsNullOrEmpty(page.Key))
                                page.Key = " and ( Event like '%" + EscapeKey(page.Key) + "%'\n)";
                            ArrayList rec = GetFilterData("EventID", 
                                sql, page.Key, filter, Selected, page.Sortfield, page.Sortorder);
                            str = APExternal.Encode(rec);
                        }
                        break;
                    case "Emp":
                        {
                            // Employees are limited to the user's departments unless GetUserDept
                            // returns empty or "0".
                            string Dept = mediator.GetUserDept(page.Userid);
                            string sql = "SELECT EmployeeID,EmployeeCode, EmployeeName, EnglishName, CardNo,HexCard,Card8,Card5,EmpEnable,Sex," +
                                        "EndDate,DeptName,JobName, EmployeeID as id from VEmployee where (EmployeeID>0)";
                            if (!string.IsNullOrEmpty(Dept))
                                if (Dept != "0") sql = sql + " and (DeptID in(" + Dept + "))";
                            // Emp builds its fragment in a local variable and leaves page.Key as
                            // the raw search text, which GetCardQuery also receives.
                            string key = "";
                            if (!string.IsNullOrEmpty(page.Key))
                            {
                                string likeKey = EscapeKey(page.Key);
                                key = " and ( (EmployeeName  like  '%" + likeKey + "%') or (EmployeeCode like '%" + likeKey +
                                     "%'\n) or (EnglishName like '%" + likeKey + "%'\n)" +
                                    DBSys.GetCardQuery(page.Key) + " or (DeptName like '%" + likeKey + "%'\n) or (JobName like '%" + likeKey + "%'\n))";
                            }
                            ArrayList rec = GetFilterData("EmployeeID", 
                                sql, key, filter, Selected, DBSys.GetCardOrder(page.Sortfield), page.Sortorder);
                            if (Selected == false)
                            {
                                // The unselected list is run through EmpCardScan on CardNo and
                                // paged by GetSelectRs using the page, and it returns early
                                // instead of falling through to the plain encoding.
                                Hashtable data1 =
                                    DBUtil.GetSelectRs(DBSys.EmpCardScan(rec, "CardNo"), page);
                                return APExternal.Encode(data1);
                            }
                            str = APExternal.Encode(rec);
                        }
                        break;
                    case "Dept":
                        {
                            string sql = "select DeptID as id from TDeptA where  (DeptID>0)";
                            if (!string.IsNullOrEmpty(page.Key))
                                page.Key = " and (DeptName like '%" + EscapeKey(page.Key) + "%'\n)";
                            ArrayList rec = GetFilterData("DeptID", 
                                sql, page.Key, filter, Selected, page.Sortfield, page.Sortorder);
                            // Dept returns only ids, joined from the id column, wrapped as
                            // {"data": list}.
                            string list = DBUtil.ArrayListToStr(rec, "id");

                            Hashtable args = new Hashtable();
                            args["data"] = list;
                            str = APExternal.Encode(args);
                        }
                        break;
                    case "Control":
                        {
                            string sql = "select Name,ControlId as id from TControl where ";
                            sql += DBUtil.GetControllerType();
                            // Controllers are limited to the user's areas unless GetUserAreas
                            // returns empty or "0".
                            string Area = mediator.GetUserAreas(page.Userid);
                            if (!string.IsNullOrEmpty(Area))
                                if (Area != "0") sql = sql + " and (AreaID in(" + Area + "))";
                            if (!string.IsNullOrEmpty(page.Key))
                                page.Key = " and (Name like '%" + EscapeKey(page.Key) + "%'\n)";
                            ArrayList rec = GetFilterData("ControlID", 
                                sql, page.Key, filter, Selected, page.Sortfield, page.Sortorder);
                            str = APExternal.Encode(rec);
                        }
                        break;
                    case "Door":
                        {
                            string sql = "select DoorName, Name,ControlID, DoorID as id from VDoor where" + 
                                DBUtil.GetControllerType();
                            if (!string.IsNullOrEmpty(page.Key))
                                page.Key = " and (DoorName like '%" + EscapeKey(page.Key) + "%'\n)";
                            ArrayList rec = GetFilterData("DoorID",
                                sql, page.Key, filter, Selected, page.Sortfield, page.Sortorder);
                            // Rows are passed by ref to DoorNameFilter before encoding, so it may
                            // change or replace the list.
                            mediator.DoorNameFilter(ref rec, "DoorName");
                            str = APExternal.Encode(rec);
                        }
                        break;
                    default:
                        break;
                }
                return str;
            }
            catch
            {
                // Any failure in lookup or querying yields an empty string rather than an error.
                return "";
            }
        }
    }
}
