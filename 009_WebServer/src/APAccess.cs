/*
 * Builds the access-group and door data behind the access-assignment screens, and passes saves and
 * deletes on to DALAccess. Most read methods first turn the caller's user id into its area scope
 * through mediator.GetUserAreas. They then fetch rows from DALAccess or DALDoorTz, clean door
 * names through the mediator, and rename ids so door rows carry a "D" prefix that timezone rows
 * reference in their pid. Several public methods return one encoded list holding door rows
 * followed by their timezone rows. GetAcsAndDoor and GetAcsDoorByEmp instead build nested
 * name/value/children trees from the MemoryTBHandle caches, and SaveData numbers, logs and saves a
 * tree of access groups before deleting the removed ones.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// Implements IAccess on top of a shared Mediator, which supplies area scoping, door name
    /// filtering and logging.
    /// </summary>
    public class APAccess : IAccess
    {
        /// <summary>
        /// Set by the constructor and not null-checked, so every method that uses it needs a
        /// non-null mediator.
        /// </summary>
        private Mediator mediator;
        public APAccess(Mediator mediator)
        {
            this.mediator = mediator;
        }
        /// <summary>
        /// 获得全部数据
        /// </summary>
        /// <returns>ArrayList</returns>
        public ArrayList GetAllData()
        {
            // An empty Hashtable is passed as the filter, so DALAccess.GetData runs with no
            // conditions.
            return GetData(new Hashtable());
        }

        /// <summary>
        /// 获取全部员工
        /// </summary>
        /// <returns>ArrayList</returns>
        public ArrayList GetAllDataEmp()
        {
            return GetDataEmp(new Hashtable());
        }

        /// <summary>
        /// 添加无权限组员工到权限分配中获取权限树，BUG14634，可以修改权限进来修改权限
        /// </summary>
        /// <param name="userid"></param>
        /// <returns></returns>
        public ArrayList AddEmpToGetAccessList(string userid)
        {
            // Calls GetDataAccess with no filter and passes userid through.
            return GetDataAccess(new Hashtable(), userid);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="data">数据集Hashtable</param>
        /// <returns>是否成功 bool</returns>
        public bool RemoveData(Hashtable data)
        {
            // The matching rows are read and logged before DALAccess deletes them; after the
            // delete the same query would find nothing to record.
            mediator.SaveLog(Language.Current.Asc_Del, true, this.GetData(data), new Hashtable());
            return DALAccess.RemoveData(data);
        }
        /// <summary>
        /// 获得列表数据
        /// </summary>
        /// <param name="data">数据集data</param>
        /// <returns>ArrayList</returns>
        public ArrayList GetData(Hashtable data)
        {
            return DALAccess.GetData(data);
        }

        /// <summary>
        /// 获取所有员工
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ArrayList GetDataEmp(Hashtable data)
        {
            return DALAccess.GetDataEmp(data);
        }

        /// <summary>
        /// 添加无权限组员工到权限分配中获取权限树，BUG14634，可以修改权限进来修改权限
        /// </summary>
        /// <param name="data"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public ArrayList GetDataAccess(Hashtable data, string UserID = "")
        {
            return DALAccess.GetDataAccess(data, UserID);
        }

        /// <summary>
        /// bug15967 通过姓名、工号检索对应工号或姓名，考虑到后台数据可能存在脏数据问题。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Hashtable GetLikeData(Hashtable data)
        {
            return DALAccess.GetLikeData(data);
        }

        /// <summary>
        /// 获得可分配门的列表
        /// </summary>
        /// <param name="page">用户识别信息</param>
        /// <param name="AreaSelect">下拉区域</param>
        /// <returns>ArrayList</returns>
        private ArrayList GetDoorAccess(ArrayList dataAll, APPage page, string AreaSelect, bool isD = true)
        {
            // Rewrites each row's id in place and returns the same list. With isD true an id of 12
            // becomes "D12", the same form AddTreeFlag gives timezone pid values, so both kinds of
            // row can sit in one tree. With isD false the id only becomes a string, and a row
            // without an id throws here.
            for (int i = 0; i < dataAll.Count; i++)
            {
                Hashtable door = (Hashtable)dataAll[i];
                string field = null;
                if (isD)
                {
                    field = "D" + door["id"].ToString();
                }
                else
                {
                    field = door["id"].ToString();
                }
                door["id"] = field;
                dataAll[i] = door;
            }
            return dataAll;
        }
        public string GetAccess(APPage page, object AcsID, object AreaSel)
        {
            // A missing or unparsable AcsID falls back to 0, and a missing area selection falls
            // back to an empty string, before GetAreaSelect turns it into the area filter.
            int acsID = APExternal.ToInt(AcsID, 0);
            string AreaSelect = APExternal.ToString(AreaSel, "");
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AreaSelect);
            ArrayList dataAll = GetAccessDoors(page, acsID, AcsSelect);
            // The DoorID list of the doors just found limits the timezone query to those doors.
            string doorlist = DBUtil.ArrayListToStr(dataAll,"DoorID");
            Hashtable data = new Hashtable();
            // GetAcsTZTrees reads these keys. UserID, AreaSelect and doorStr must be present
            // because it calls ToString on them, and AcsSelect is not set here, so that query gets
            // an empty AcsSelect.
            data["UserID"] = page.Userid;
            data["AreaSelect"] = APExternal.Encode(AcsSelect);
            data["doorStr"] = doorlist;
            data["AcsID"] = acsID;
            ArrayList timezones = GetAcsTZTrees(data);
            // Door rows come first and timezone rows follow them in the one encoded list.
            dataAll.AddRange(timezones);
            return APExternal.Encode(dataAll);
        }
        /// <summary>
        /// 获取所有门
        /// </summary>
        /// <param name="page"></param>
        /// <param name="AcsID"></param>
        /// <param name="AreaSelect"></param>
        public string GetAllAccessDoor(APPage page, object AcsID, object AreaSel,object action)
        {
            string AreaSelect = APExternal.ToString(AreaSel, "");
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AreaSelect);
            ArrayList dataAll = GetAllAcsDoors(page, AcsSelect);
            string doorlist = DBUtil.ArrayListToStr(dataAll,"DoorID");
            string UserID = page.Userid;
            // Timezones are fetched for every listed door, whatever the access group.
            ArrayList timezones = GetAllAcsTZTrees(UserID, APExternal.Encode(AcsSelect), doorlist);
            // Only for "add": timezones the group already holds are dropped, then doors left with
            // no timezone are dropped as well.
            if (APExternal.ToString(action,"")=="add")
            {
                int acsID = APExternal.ToInt(AcsID, 0);
                // Timezones already held by the group, which are the entries to hide from the add
                // list.
                ArrayList atz = GetAcsTzIDTrees(page.Userid, page.Key, acsID, AcsSelect); //BUG18661 分配权限中的时间模版显示问题
                // The loop below walks a copy because dataAll is changed inside it.
                ArrayList distz = new ArrayList(dataAll);
                string filedcheck = "";
                // Timezones indexed by id, so each held one can be removed by reference.
                Dictionary<string, Hashtable> ztz = DBUtil.ArrayListToDict(timezones,"id");
                foreach (Hashtable h in atz)
                {
                    filedcheck = h["id"].ToString();
                    timezones.Remove(ztz[filedcheck]);
                }
                // Re-indexed by DoorID after the removals, so a door stays only while at least one
                // of its timezones remains. Example: door 7 has timezones A and B and the group
                // holds both, so both go and door 7 is removed.
                ztz = DBUtil.ArrayListToDict(timezones, "DoorID");
                foreach (Hashtable h in distz)
                {
                    filedcheck = h["DoorID"].ToString();
                    Hashtable found;
                    if (!ztz.TryGetValue(filedcheck, out found) || found == null)
                        dataAll.Remove(h);
                }
               
            }
            dataAll.AddRange(timezones);
            return APExternal.Encode(dataAll);
        }


        public string GetAllLiftAccessDoor(APPage page, object AcsID, object AreaSel, object action)
        {
            string AreaSelect = APExternal.ToString(AreaSel, "");
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AreaSelect);
            //BUG19156 修改权限时，点击电梯权限弹出的时间模板2个大小不一样？而且时间模板还同时出现了想个名称-根据参数读取模块名称
            ArrayList dataAll = GetAllLiftAcsDoors(page, AcsSelect);//BUG19156 梯控修改权限时，门控时间模选择后来回切换，再点门控的权限选项，时间模板被修改
            string doorlist = DBUtil.ArrayListToStr(dataAll,"DoorID");
            string UserID = page.Userid;
            // Same flow as GetAllAccessDoor, but with the lift door list, the lift name filter and
            // the lift timezone query.
            ArrayList timezones = GetAllLiftAcsTZTrees(UserID, APExternal.Encode(AcsSelect), doorlist);
            if (APExternal.ToString(action, "") == "add")
            {
                int acsID = APExternal.ToInt(AcsID, 0);
                // Held timezones come from GetLiftAcsTzIDTrees1, which runs the same
                // DALAccess.GetAcsTzIDTrees query as the door version.
                ArrayList atz = GetLiftAcsTzIDTrees1(page.Userid, page.Key, acsID, AcsSelect); //BUG18661 分配权限中的时间模版显示问题 编辑员工权限中获取AcsID 不正确
                ArrayList distz = new ArrayList(dataAll);
                string filedcheck = "";
                Dictionary<string, Hashtable> ztz = DBUtil.ArrayListToDict(timezones,"id");
                foreach (Hashtable h in atz)
                {
                    filedcheck = h["id"].ToString();
                    timezones.Remove(ztz[filedcheck]);
                }
                ztz = DBUtil.ArrayListToDict(timezones, "DoorID");
                foreach (Hashtable h in distz)
                {
                    filedcheck = h["DoorID"].ToString();
                    Hashtable found;
                    if (!ztz.TryGetValue(filedcheck, out found) || found == null)
                        dataAll.Remove(h);
                }

            }
            dataAll.AddRange(timezones);
            return APExternal.Encode(dataAll);
        }

        /// <summary>
        /// 根据权限获得功能权限对应的功能
        /// </summary>
        /// <param name="AcsID"></param>
        /// <param name="AreaSel"></param>
        /// <returns></returns>
        public string GetAccessAllTzs(string UserID, object acsID, object areasel)
        {
            int AcsID = APExternal.ToInt(acsID, 0);
            string AreaSel = APExternal.ToString(areasel, "");
            ArrayList alArry = GetAccessAllTzStr(UserID, AcsID, AreaSel);
            // Returns only the ids joined by DBUtil.ArrayListToStr, while GetLiftAccessAllTzs
            // returns the full encoded rows.
            return DBUtil.ArrayListToStr(alArry, "id");
        }

        public string GetLiftAccessAllTzs(string UserID, object acsID, object areasel)
        {
            int AcsID = APExternal.ToInt(acsID, 0);
            string AreaSel = APExternal.ToString(areasel, "");
            ArrayList alArry = GetLiftAccessAllTzStr(UserID, AcsID, AreaSel);
            return APExternal.Encode(alArry);
        }

        public ArrayList GetAccessAllTzStr(string UserID, int AcsID, string AreaSel)
        {
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AreaSel);
            // Passes an empty key, unlike GetAllAccessDoor, which passes page.Key.
            return GetAcsTzIDTrees(UserID, "", AcsID, AcsSelect);
        }

        public ArrayList GetLiftAccessAllTzStr(string UserID, int AcsID, string AreaSel)
        {
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AreaSel);
            return GetLiftAcsTzIDTrees(UserID, "", AcsID, AcsSelect);
        }

        /// <summary>
        ///     获取门下所有权限模块信息，如果acsid为-1则获取当前所有有权限的
        /// </summary>
        /// <param name="page">用户识记信息</param>
        /// <param name="AcsID">权限ID</param>
        /// <returns></returns>
        public string GetAcsDoorsTz(APPage page, object acsID, object AcsList)
        {
            StringBuilder doors = new StringBuilder();
            string AcsSelectObj = APExternal.ToString(AcsList, "");
            string AcsSelect = AcsSystem.APSystem.GetAreaSelect(AcsSelectObj);
            // page.Userid is replaced by its area scope, so the caller's page keeps the converted
            // value after this call.
            page.Userid = mediator.GetUserAreas(page.Userid);
            ArrayList dataAll = DALAccess.GetAccessDoors(page, AcsSelect);
            mediator.DoorNameFilter(ref dataAll , "Name");
            // Prefixes each door id with "D" and collects DoorIDs as a comma list, e.g. doors 3
            // and 7 give "3,7"; empty rows are skipped for both.
            foreach (Hashtable rec in dataAll)
            {
                if (rec.Count > 0)
                {
                    rec["id"] = "D" + rec["id"].ToString();
                    if (doors.ToString() == "")
                        doors.Append(rec["DoorID"].ToString());
                    else
                        doors.Append("," + rec["DoorID"].ToString());
                }
            }

            Hashtable data = new Hashtable();
            data["UserID"] = page.Userid;
            // The area filter reaches the query through AcsSelect while AreaSelect stays empty;
            // AcsID is not set, so GetAcsTZTrees uses 0.
            data["AreaSelect"] = "";//bug12678 修改
            data["doorStr"] = doors.ToString();
            data["AcsSelect"] = AcsSelect;
            ArrayList timezones = GetAcsTZTrees(data);
            dataAll.AddRange(timezones);
            return APExternal.Encode(dataAll);
        }

        /// <summary>
        ///     获取某权限可分配的门
        /// </summary>
        /// <param name="page">用户识记信息</param>
        /// <param name="AcsID">权限ID</param>
        /// <returns></returns>
        public ArrayList GetAccessDoors(APPage page, int AcsID, string AreaSelect)
        {
            // Uses the same user scoping as the other door lookups, and GetDoorAccess gives the
            // result ids the "D" prefix.
            page.Userid = mediator.GetUserAreas(page.Userid);
            ArrayList dataAll = DALAccess.GetAccessDoors(page, AcsID, AreaSelect);
            mediator.DoorNameFilter(ref dataAll , "Name");
            return GetDoorAccess(dataAll, page, AreaSelect);
        }
        
        /// <summary>
        /// 判断当前的门名称是否符合Json格式
        /// </summary>
        /// <param name="DoorName"></param>
        /// <returns></returns>
        private bool IsJson(string DoorName)
        {
            // Only checks that both brace characters occur somewhere in the name.
            return DoorName.Contains("{") && DoorName.Contains("}");
        }
        /// <summary>
        /// 获取门名称，兼容Json、非Json格式
        /// </summary>
        /// <param name="DoorName"></param>
        /// <returns></returns>
        public string GetDoorName(string p)
        {
            // For a JSON name, returns its In value, or an empty string when In is missing; any
            // other name is returned unchanged.
            if (IsJson(p))
            {
                Hashtable hs = APExternal.ToHashtable(p);
                return APExternal.ToString(hs["In"], "");
            }
            return p;
        }
        /// <summary>
        /// 获得对应的门情况
        /// </summary>
        /// <param name="strDepIds"></param>
        /// <returns></returns>
        public ArrayList GetAcsAndDoor()
        {
            // Any exception while building the tree yields an empty list instead of a partial one.
            try
            {
                //在初始化权限的时候使用防止非法数据
                //异常的数据为AccessName是否为空，没有权限字段
                ArrayList data = GetData(new Hashtable());
                List<Hashtable> doors = MemoryTBHandle.VDoor.GetAllDoorList();
                // Doors whose Type is "5" are left out; a door with no Type entry throws and ends
                // in the empty result.
                doors = doors.Where(t => t["Type"].ToString() != "5").ToList();
                ArrayList doorsArray = new ArrayList(doors);
                // isD false keeps the plain id, which is then used for the
                // MemoryTBHandle.TDoorTime.GetDoorTZ lookup.
                ArrayList alldoors = GetDoorAccess(doorsArray, new APPage(), "", false);
                foreach (Hashtable rec in alldoors)
                {
                    // Doors with no timezone list are skipped here, so they get no children, name,
                    // value or disabled keys.
                    List<Hashtable> dooortz = MemoryTBHandle.TDoorTime.GetDoorTZ(rec["id"].ToString());
                    if (dooortz == null)
                        continue;
                    // Only entries whose Deleted is "0" become children, and each gets a "dt_"
                    // value, e.g. id 4 gives "dt_4".
                    dooortz = dooortz.Where(t => APExternal.ToString(t["Deleted"], "") == "0").ToList();
                    List<Hashtable> children = new List<Hashtable>();
                    foreach (Hashtable dooter in dooortz)
                    {
                        dooter["name"] = dooter["DoorTimeName"];
                        dooter["value"] = "dt_" + dooter["id"];
                        dooter["otype"] = "door";
                        children.Add(dooter);
                    }

                    rec["Name"] = this.GetDoorName(APExternal.ToString(rec["DoorName"], ""));
                    rec["children"] = children;
                    rec["name"] = rec["Name"];
                    rec["value"] = "door_" + rec["id"];
                    // Door nodes are disabled. Groups carry "acs_" values and doors carry "door_"
                    // values, so the kinds of node can be told apart.
                    rec["disabled"] = true;
                }
                ArrayList parent = new ArrayList();
                ArrayList sub = new ArrayList();
                foreach (Hashtable rec in data)
                {
                    rec["name"] = rec["AccessName"];
                    rec["value"] = "acs_" + rec["ACCESSID"];
                    rec["otype"] = "acs";
                    // Groups with an UpAccessID go into parent; the others, the top-level groups,
                    // go into sub.
                    if (rec["UpAccessID"] != null)
                    {
                        parent.Add(rec);
                    }
                    else
                    {
                        sub.Add(rec);
                    }
                }

                // Each nested group gets as children the nested groups whose UpAccessID equals its
                // ACCESSID, comparing every pair.
                foreach (Hashtable rec in parent)
                {
                    ArrayList subTmp = new ArrayList();
                    foreach (Hashtable recSub in parent)
                    {
                        if (recSub["UpAccessID"].ToString() == rec["ACCESSID"].ToString())
                        {
                            subTmp.Add(recSub);
                        }
                    }
                    rec["children"] = subTmp;
                }
                // Each top-level group gets the nested groups that point directly at it, so the
                // tree links from sub down through parent.
                foreach (Hashtable recSur in sub)
                {
                    ArrayList parentTmp = new ArrayList();
                    foreach (Hashtable recParent in parent)
                    {
                        if (recParent["UpAccessID"].ToString() == recSur["ACCESSID"].ToString())
                        {
                            parentTmp.Add(recParent);
                        }
                    }
                    recSur["children"] = parentTmp;
                }

                ArrayList retList = new ArrayList();

                // Only top-level groups are returned, followed by every door node; nested groups
                // are reached through children.
                retList.AddRange(sub);
                retList.AddRange(alldoors);
                return retList;
            }
            catch (Exception)
            {
                return new ArrayList();
            }
        }


        /// <summary>
        /// Builds the same group tree as GetAcsAndDoor, without doors, otype or exception handling,
        /// and returns the top-level groups.
        /// </summary>
        private ArrayList GetEditEmpOnlyAcsBySelect()
        {
            ArrayList data = GetData(new Hashtable());

            ArrayList parent = new ArrayList();
            ArrayList sub = new ArrayList();

            foreach (Hashtable rec in data)
            {
                rec["name"] = rec["AccessName"];
                rec["value"] = "acs_" + rec["ACCESSID"];
                if (rec["UpAccessID"] != null)
                {
                    parent.Add(rec);
                }
                else
                {
                    sub.Add(rec);
                }
            }

            foreach (Hashtable rec in parent)
            {
                ArrayList subTmp = new ArrayList();
                foreach (Hashtable recSub in parent)
                {
                    if (recSub["UpAccessID"].ToString() == rec["ACCESSID"].ToString())
                    {
                        subTmp.Add(recSub);
                    }
                }
                rec["children"] = subTmp;
            }
            foreach (Hashtable recSur in sub)
            {
                ArrayList parentTmp = new ArrayList();
                foreach (Hashtable recParent in parent)
                {
                    if (recParent["UpAccessID"].ToString() == recSur["ACCESSID"].ToString())
                    {
                        parentTmp.Add(recParent);
                    }
                }
                recSur["children"] = parentTmp;
            }
            return sub;
        }


        /// <summary>
        /// 员工信息表中的ACCESSID和门禁表 ACS表 和员工Access_time 和tdoor 和doortime
        /// </summary>
        /// <param name="id">EmployeeID：人员编号</param>
        /// <returns></returns>
        public List<Hashtable> GetAcsDoorByEmp(string id)
        {
            //拿到员工所拥有的权限
            Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(id);
            // Starts from the rows DALAccess returns for the employee; the branches below append
            // to this list.
            ArrayList temp = DALAccess.GetAcsDoorByEmp(id);
            //拿到权限组树
            ArrayList allData = GetEditEmpOnlyAcsBySelect();

            // An unknown employee gets only those rows, with no group or per-employee entries
            // added.
            if (emp != null)
            {
                ArrayList allCheck = new ArrayList();
                // ACCESSID "-1" marks an employee with individual assignments rather than a group.
                if (APExternal.ToString(emp["ACCESSID"],"") == "-1")//单独权限分配
                {
                    allCheck = DALAccess.GetAcsByEmpFromEmpAccessTZ(id);
                    Dictionary<string, ArrayList> dicDoor = new Dictionary<string, ArrayList>();

                    foreach (Hashtable rec in allCheck)
                    {

                        string doorid = APExternal.ToString(rec["DoorID"], "");
                      
                        // Rows with a DoorID are door timezones, grouped by door, with their id
                        // rewritten to "dt_" plus tzid, e.g. tzid 9 gives "dt_9". Rows without a
                        // DoorID are groups and are added straight away.
                        if (doorid != "")//如果是门，key为门ID ，value为时间模板集合
                        {
                            if (!dicDoor.ContainsKey(doorid))
                            {
                                dicDoor[doorid] = new ArrayList();
                            }

                            string tzid = APExternal.ToString(rec["tzid"], "");
                            rec["id"] = "dt_" + tzid;
                            rec["otype"] = "door";
                            rec["Name"] = APExternal.ToString(rec["DoorTimeName"], "");
                            dicDoor[doorid].Add(rec);
                        }
                        else//如果是权限
                        {
                            rec["otype"] = "acs";
                            temp.Add(rec);
                        }
                    }

                    // Door timezone rows are appended after the group rows, one door's set at a
                    // time.
                    foreach (KeyValuePair<string, ArrayList> ss in dicDoor)
                    {
                        foreach (Hashtable rec in ss.Value)
                        {
                            temp.Add(rec);
                        }

                    }
                }
                else//权限分配
                {
                    ArrayList arAccess = new ArrayList();
                    // Flattens the group tree, then adds only the first group whose ACCESSID
                    // matches the employee's.
                    foreachChid(allData, ref  arAccess);

                    foreach (Hashtable acceTemp1 in arAccess)
                    {
                        if (APExternal.ToString(acceTemp1["ACCESSID"], "") == APExternal.ToString(emp["ACCESSID"], ""))
                        {
                            // Copies the lower-case name into Name because the final loop sets
                            // name from Name.
                            acceTemp1["Name"] = acceTemp1["name"];
                            acceTemp1["otype"] = "acs";
                            temp.Add(acceTemp1);
                            break;
                        }
                    }
                }
            }

            // Every node gets name from Name and value from id, and so does each child in an
            // ArrayList children entry; this replaces the "acs_" value set while building a group.
            List<Hashtable> lstTree= new List<Hashtable>(temp.Cast<Hashtable>());
            foreach (Hashtable rec in lstTree)
            {

                if (rec.ContainsKey("children"))
                {
                    ArrayList children = rec["children"] as ArrayList;
                    if (children!=null)
                    {
                        foreach (Hashtable chi in children)
                        {
                            chi["name"] = chi["Name"];
                            chi["value"] = chi["id"];
                        }                     
                    }
               

                }
                rec["name"] = rec["Name"];
                rec["value"] = rec["id"];
            }
            return lstTree;
        }

        /// <summary>
        /// Walks the tree depth first into retlist, which is also what it returns. A node is added
        /// only when its children entry is not null, after any non-empty children have been
        /// visited; nodes without a children entry are not added.
        /// </summary>
        private ArrayList foreachChid(ArrayList list, ref ArrayList retlist)
        {
            foreach(Hashtable temp in list)
            {
                if (temp["children"] != null)
                {
                    ArrayList tempData = (ArrayList)temp["children"];
                    if (tempData.Count > 0)
                    {
                        ArrayList arrayTemp = this.foreachChid((ArrayList)temp["children"], ref retlist);
                        retlist.AddRange(arrayTemp);
                    }


                    retlist.Add(temp);
                }
            }

            return retlist;
        }

        /// <summary>
        ///     访问选择的门(根据门编号)
        /// </summary>
        /// <param name="page">用户识记信息</param>
        /// <param name="AcsSelect">选择的门列表通过逗号连接的doorID</param>
        /// <returns></returns>
        public ArrayList GetAccessDoors(APPage page, string AcsSelect)
        {
            page.Userid = mediator.GetUserAreas(page.Userid);
            ArrayList dataAll = DALAccess.GetAccessDoors(page, AcsSelect);
            mediator.DoorNameFilter(ref dataAll , "Name");
            ArrayList tempData = new ArrayList();
            Dictionary<string, Hashtable> dictDoor = new Dictionary<string, Hashtable>();
            // Rows pass through a dictionary keyed by DoorID, so the result holds at most one row
            // per DoorID key, each with "D" prefixed to its id.
            dictDoor = DBUtil.ArrayListToDict(dataAll, "DoorID");
            foreach (KeyValuePair<string, Hashtable> rec in dictDoor)
            {
                Hashtable row = rec.Value;
                row["id"] = "D" + row["id"].ToString();
                tempData.Add(row);
            }

            return tempData;
        }

        /// <summary>
        /// 获取所有门列表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="AreaSelect"></param>
        /// <returns></returns>
        public ArrayList GetAllAcsDoors(APPage page, string AreaSelect)
        {
            // Scopes the user, filters door names and prefixes ids with "D", like GetAccessDoors.
            page.Userid = mediator.GetUserAreas(page.Userid);
            ArrayList dataAll = DALAccess.GetAllAcsDoors(page, AreaSelect);
            mediator.DoorNameFilter(ref  dataAll ,  "Name");
            return GetDoorAccess(dataAll, page, AreaSelect);
        }

        /// <summary>
        /// 获取所有门列表 和GetAllAcsDoors类似这个是梯控的
        /// </summary>
        /// <param name="page"></param>
        /// <param name="AreaSelect"></param>
        /// <returns></returns>
        public ArrayList GetAllLiftAcsDoors(APPage page, string AreaSelect)
        {
            page.Userid = mediator.GetUserAreas(page.Userid);
            ArrayList dataAll = DALAccess.GetAllLiftAcsDoors(page, AreaSelect);
            // Lift doors use the mediator's lift name filter instead of DoorNameFilter.
            mediator.LiftDoorNameFilter(ref  dataAll, "Name");
            return GetDoorAccess(dataAll, page, AreaSelect);
        }

        /// <summary>
        /// 获取门与时段树形列表
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public ArrayList GetAcsTZTrees(Hashtable data)
        {
            // UserID, AreaSelect and doorStr are required keys because ToString on a missing one
            // throws; AcsSelect and AcsID default to "" and 0.
            string UserID = data["UserID"].ToString();
            string AreaSelect = data["AreaSelect"].ToString();
            string doorStr = data["doorStr"].ToString();
            string AcsSelect = APExternal.ToString(data["AcsSelect"], "");

            int AcsID = APExternal.ToInt(data["AcsID"], 0);
            UserID = mediator.GetUserAreas(UserID);
            ArrayList dataAll = DALAccess.GetAcsTZTrees(AcsID, AcsSelect, UserID, doorStr, AreaSelect);
            // The timezone rows' pid gets the same "D" prefix as the door ids.
            return AddTreeFlag(dataAll, "pid");
        }
        /// <summary>
        /// 获取门与权限树
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="AreaSelect"></param>
        /// <param name="doorList"></param>
        /// <returns></returns>
        public ArrayList GetAllAcsTZTrees(string UserID, string AreaSelect, string doorList)
        {
            UserID = mediator.GetUserAreas(UserID);
            ArrayList dataAll = 
                DALDoorTz.GetAllOpenTZ(UserID, AreaSelect, doorList);
            return AddTreeFlag(dataAll, "pid");
        }

        public ArrayList GetAllLiftAcsTZTrees(string UserID, string AreaSelect, string doorList)
        {
            UserID = mediator.GetUserAreas(UserID);
            ArrayList dataAll =
                DALDoorTz.GetAllLiftOpenTZ(UserID, AreaSelect, doorList);
            return AddTreeFlag(dataAll, "pid");
        }

        /// <summary>
        /// 重构添加对应的树形结构
        /// </summary>
        /// <param name="doorTimeZone"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        private ArrayList AddTreeFlag(ArrayList doorTimeZone, string field)
        {
            // Prefixes "D" to the given field of every non-empty row in place, e.g. pid 12 becomes
            // "D12" and matches a door whose id was turned into "D12"; empty rows are left as they
            // are.
            for (int i = 0; i < doorTimeZone.Count; i++)
            {
                Hashtable doorTimer = (Hashtable)doorTimeZone[i];

                if (doorTimer.Count > 0)
                {
                    doorTimer[field] = "D" + doorTimer[field].ToString();
                    doorTimeZone[i] = doorTimer;
                }
            }
            return doorTimeZone;
        }

        /// <summary>
        /// 根据acs得到对应的时间模板
        /// </summary>
        /// <param name="AcsID"></param>
        /// <returns></returns>
        public ArrayList GetAcsTzIDTrees(string UserID, string key, int AcsID, string AreaSelect)
        {
            UserID = mediator.GetUserAreas(UserID);
            return DALAccess.GetAcsTzIDTrees( UserID, key, AcsID, AreaSelect);
        }

        /// <summary>
        /// 电梯梯控设置权限中获取所有的时间组
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="key"></param>
        /// <param name="AcsID"></param>
        /// <param name="AreaSelect"></param>
        /// <returns></returns>
        public ArrayList GetLiftAcsTzIDTrees1(string UserID, string key, int AcsID, string AreaSelect)
        {
            // Runs DALAccess.GetAcsTzIDTrees, the door query, whereas GetLiftAcsTzIDTrees below
            // calls DALAccess.GetLiftAcsTzIDTrees.
            UserID = mediator.GetUserAreas(UserID);
            return DALAccess.GetAcsTzIDTrees(UserID, key, AcsID, AreaSelect);
        }

        /// <summary>
        /// 电梯梯控中获取所有的时间组
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="key"></param>
        /// <param name="AcsID"></param>
        /// <param name="AreaSelect"></param>
        /// <returns></returns>
        public ArrayList GetLiftAcsTzIDTrees(string UserID, string key, int AcsID, string AreaSelect)
        {
            UserID = mediator.GetUserAreas(UserID);
            return DALAccess.GetLiftAcsTzIDTrees(UserID, key, AcsID, AreaSelect);
        }

        /// <summary>
        /// 分配权限
        /// </summary>
        /// <param name="data">ArrayList</param>
        /// <param name="Removed">ArrayList</param>
        /// <returns></returns>
        public string SaveData(object data, object Removed)
        {
            string sucID = ""; //第一次新增时返回ACCESSID，方便采用返回值再去进行权限下发
            Hashtable acs;
            ArrayList alist = APExternal.ToArrayList(data);
            ArrayList removelist = APExternal.ToArrayList(Removed);
            // The incoming tree is turned into a list by AcsSystem.APSystem.ToList, called with
            // "-1", children, ACCESSID and UpAccessID.
            ArrayList al = AcsSystem.APSystem.ToList(alist, "-1", "children", "ACCESSID", "UpAccessID");
            
            for (int i = 0, j = al.Count; i < j; i++)//存储number流水号
            {
                acs = (Hashtable)al[i];
                // num is the record's position in this list, starting at 0.
                acs["num"] = i;
                acs["ACCESSID"] = APExternal.ToString(acs["ACCESSID"],Guid.NewGuid().ToString());//权限ID为空时赋予新的GUID
            }
           
            // ToList runs again on the original input after the first pass has written num and
            // ACCESSID.
            al = AcsSystem.APSystem.ToList(alist, "-1", "children", "ACCESSID", "UpAccessID");
           
            foreach (Hashtable rec in al)
            {
                try
                {
                    string type = APExternal.ToString(rec["_state"], "edit");//常规问题，采用是state获取不到_state，所以type为增加权限类型都为Edit
                    // New groups get createtime, and an add is logged only when the cache has no
                    // group with this ACCESSID yet.
                    if (1 == APExternal.IsAdd(type))//只有新增权限时进行获取
                    {
                        rec["createtime"] = DateTime.Now;
                        Hashtable temp = MemoryTBHandle.TACCESS.GetACCESS(APExternal.ToString(rec["ACCESSID"], ""));
                        if (temp == null || temp.Count == 0)
                        {
                            mediator.SaveLog(AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp10", "新增权限", ""), true, new ArrayList(), rec);
                        }
                    }
                    else if (2 == APExternal.IsEdit(type))//2表示对现有权限进行编辑
                    {
                        // An edit is logged only when the cached AccessName differs, with the
                        // cached row as the old value.
                        Hashtable temp = MemoryTBHandle.TACCESS.GetACCESS(APExternal.ToString(rec["ACCESSID"], ""));
                        if (temp != null && temp.Count > 0)
                        {
                            if (APExternal.ToString(temp["AccessName"], "") != APExternal.ToString(rec["AccessName"], ""))
                            {
                                mediator.SaveLog(AcsLanguage.ChangeLang.GetBackstageString("BLLEmpAcsUp2", "修改权限", ""), true, new ArrayList() { temp }, rec);
                            }
                        }
                    }
                    // sucID keeps the result of the last add or edit saved, so with several
                    // records only the last one's value is returned.
                    if (1 == APExternal.IsAdd(type) || 2 == APExternal.IsEdit(type))
                    {
                        sucID = DALAccess.SaveData(rec);//只有新增权限和编辑权限时采用
                    }
                   
                }
                catch (Exception e)
                {
                    // A failing record is logged and the remaining records are still processed.
                    mediator.SaveExceptLog(Language.Current.Asc_Del, e.Message);
                }
            }
            
            // Removals go through RemoveData, which logs each one before deleting; an error on one
            // is logged and the loop goes on.
            foreach (Hashtable rec in removelist)
            {
                try
                {
                    RemoveData(rec);
                }
                catch (Exception e)
                {
                    mediator.SaveExceptLog(Language.Current.Asc_Del, e.Message);
                }
            }
            return sucID;
        }
    }
}
