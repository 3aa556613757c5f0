/*
 * Wraps DALDepart for the department tree and adds two pieces of logic of its own. AddDept turns
 * up to four department names, with the top level passed last, into a parent-child chain. It
 * reuses departments found by name, level and parent, and creates the rest. SaveData applies
 * edited tree rows as DALDepart saves or deletes, then deletes the separately listed departments.
 * The remaining members forward to DALDepart.
 */
using System.Collections;
using WebServer;

namespace AcsSystem
{
    /// <summary>
    /// 部门服务（三级部门树 TDeptA），由 DALDepart 读写
    /// </summary>
    public class APDept
    {
        private Mediator mediator;

        public APDept(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 按名称找到（没有则建立）部门链，dept4 为最上级、dept1 为本级，空名称跳过；返回本级部门ID
        /// </summary>
        public int AddDept(string dept1, string dept2, string dept3, string dept4)
        {
            int upid = 0;
            int level = 1;
            // Walks from the top level down, and an empty name is skipped without raising the
            // level. E.g. dept4 "HQ", dept3 "", dept2 "Sales" and dept1 "East" look up HQ at level
            // 1 under 0, Sales at level 2 under HQ, and East at level 3 under Sales, then return
            // East's id.
            foreach (string name in new string[] { dept4, dept3, dept2, dept1 })
            {
                if (string.IsNullOrEmpty(name)) continue;
                Hashtable d = DALDepart.GetDeptByCondition(name, level, upid);
                int id = APExternal.ToInt(d["DeptID"], 0);
                // A department is created when none was found. One is also created when a
                // top-level lookup returns a department that has a parent, so a top-level name
                // never resolves to a nested department.
                if (id <= 0 || (upid == 0 && APExternal.ToInt(d["UpDeptID"], -1) > 0))
                {
                    Hashtable nd = new Hashtable();
                    nd["DeptName"] = name;
                    nd["UpDeptID"] = upid;
                    nd["DeptLevel"] = level;
                    // A save that returns nothing numeric gives id 0, and the following names are
                    // then looked up under parent 0.
                    id = APExternal.ToInt(DALDepart.SaveDepart(nd), 0);
                }
                upid = id;
                level++;
            }
            // Returns 0 when every name is empty.
            return upid;
        }

        /// <summary>
        /// 本级部门名称（dept1，空时取上一级）
        /// </summary>
        public string GetDeptName(string dept1, string dept2, string dept3, string dept4)
        {
            // Checks from dept1 upward, so the lowest non-empty name is returned.
            foreach (string name in new string[] { dept1, dept2, dept3, dept4 })
            {
                if (!string.IsNullOrEmpty(name)) return name;
            }
            return "";
        }

        /// <summary>
        /// 全部部门及其上两级名称 {DeptLevel,DeptName1,DeptName2,DeptName3,DeptID}
        /// </summary>
        public ArrayList GetDept()
        {
            return DALDepart.GetDept();
        }

        /// <summary>
        /// 部门列表（id 为空取全部）
        /// </summary>
        public ArrayList GetData(string id)
        {
            return DALDepart.GetDepartById(id);
        }

        /// <summary>
        /// 部门列表，另加“全部部门”(DeptID=-1)
        /// </summary>
        public ArrayList GetData_D(string id)
        {
            return DALDepart.GetDepartById_D(id);
        }

        /// <summary>
        /// 全部部门（树形数据：DeptID, DeptName, UpDeptID(-1 为顶级), id）
        /// </summary>
        public ArrayList GetAllData()
        {
            return DALDepart.GetDepartById("");
        }

        /// <summary>
        /// 保存部门树的编辑：_state=added/modified 新增或修改（_level 为层级，从0起），removed 删除；
        /// Removed 为另外删除的部门。返回最后保存的部门ID
        /// </summary>
        public string SaveData(object data, object Removed)
        {
            string id = "";
            foreach (object o in APRows.ToRows(data))
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                string rid = APExternal.ToString(row["DeptID"] ?? row["id"], "");
                if (APRows.IsRemoved(row))
                {
                    if (rid != "") Remove(rid);
                    continue;
                }
                Hashtable dept = new Hashtable();
                dept["DeptName"] = APExternal.ToString(row["DeptName"], "");
                int upid = APExternal.ToInt(row["UpDeptID"], 0);
                dept["UpDeptID"] = upid < 0 ? 0 : upid;
                // The tree's _level counts from 0 while DeptLevel counts from 1, so _level 0
                // becomes 1. Without _level the row's DeptLevel is used, defaulting to 1.
                int level = row.Contains("_level") ? APExternal.ToInt(row["_level"], 0) + 1 : APExternal.ToInt(row["DeptLevel"], 1);
                dept["DeptLevel"] = level;
                string state = APExternal.ToString(row["_state"], "").ToLower();
                // Empty or "0" ids and added states save as new. Otherwise the id goes into both
                // id and DeptID for the update.
                bool isNew = rid == "" || rid == "0" || state == "added" || state == "add";
                if (!isNew)
                {
                    dept["id"] = rid;
                    dept["DeptID"] = rid;
                }
                string saved = DALDepart.SaveDepart(dept);
                // For an update, the row's own id is kept rather than the value DALDepart returns.
                id = isNew ? saved : rid;
            }
            foreach (string rid in APRows.ToIds(Removed, "DeptID"))
                Remove(rid);
            return id;
        }

        private void Remove(string id)
        {
            Hashtable h = new Hashtable();
            h["DeptID"] = id;
            DALDepart.DeleteDepart(h);
        }
    }
}
