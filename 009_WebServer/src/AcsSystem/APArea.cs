/*
 * Reads and saves the area tree kept in TArea through DBSys. GetData is the base query. GetArea_a
 * appends an "all areas" entry with AreaID -1, and GetAllNode puts a root node with AreaID 0 in
 * front. Top-level areas hang under that root because a null UpAreaID is read as 0. SaveData
 * inserts, updates or deletes each edited row, then deletes the separately listed areas. Deleting
 * an area moves its controllers to area 0.
 */
using System.Collections;
using AcsLanguage;
using WebServer;

namespace AcsSystem
{
    /// <summary>
    /// 区域服务（控制器分组树 TArea）
    /// </summary>
    public class APArea
    {
        private Mediator mediator;

        /// <summary>
        /// AreaID is returned a second time as id, for tree widgets.
        /// </summary>
        private const string SelectSql = @"select AreaID,AreaName,(case when UpAreaID is null then 0 else UpAreaID end) as UPAreaID,
                AreaID as id from TArea ";

        public APArea(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 区域列表 {AreaID,AreaName,UPAreaID,id}（id 为空取全部）
        /// </summary>
        public ArrayList GetData(string id)
        {
            string sql = SelectSql;
            Hashtable ht = new Hashtable();
            // A null or empty id leaves out the where clause, so all areas come back.
            if (!string.IsNullOrEmpty(id))
            {
                sql += " where AreaID = @AreaID";
                ht["AreaID"] = id;
            }
            sql += " order by AreaID";
            return DBSys.Select(sql, ht);
        }

        /// <summary>
        /// 区域列表，另加“全部区域”(AreaID=-1)
        /// </summary>
        public ArrayList GetArea_a(string id)
        {
            ArrayList list = GetData(id);
            Hashtable h = new Hashtable();
            h["AreaName"] = ChangeLang.GetBackstageString("AllArea", "Backstage", "");
            h["AreaID"] = "-1";
            // The entry is appended after the ordered rows, so it comes last, unlike GetAllNode's
            // root, which comes first.
            list.Add(h);
            return list;
        }

        /// <summary>
        /// 区域树：根节点（AreaID=0，UPAreaID=-1）加全部区域
        /// </summary>
        public ArrayList GetAllNode()
        {
            ArrayList list = GetData("");
            Hashtable root = new Hashtable();
            root["AreaID"] = 0;
            root["AreaName"] = ChangeLang.GetBackstageString("AllArea", "Backstage", "");
            root["UPAreaID"] = -1;
            root["id"] = 0;
            root["img"] = "group.png";
            list.Insert(0, root);
            return list;
        }

        /// <summary>
        /// 保存区域树的编辑：无 AreaID 或 _state=added 新增，其余修改，_state=removed 删除；
        /// Removed 为另外删除的区域（其控制器归到区域0）。返回最后保存的区域ID
        /// </summary>
        public string SaveData(object data, object Removed)
        {
            string id = "";
            foreach (object o in APRows.ToRows(data))
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                // A row may carry its key as AreaID or, from a tree widget, as id. AreaID is
                // preferred when present.
                string rid = APExternal.ToString(row["AreaID"] ?? row["id"], "");
                if (APRows.IsRemoved(row))
                {
                    if (rid != "") Remove(rid);
                    continue;
                }
                Hashtable ht = new Hashtable();
                ht["AreaName"] = APExternal.ToString(row["AreaName"], "");
                int upid = APExternal.ToInt(row["UPAreaID"] ?? row["UpAreaID"], 0);
                // A negative parent, such as the root node's -1, is stored as 0, i.e. top level.
                ht["UpAreaID"] = upid < 0 ? 0 : upid;
                string state = APExternal.ToString(row["_state"], "").ToLower();
                // An empty or "0" id, or an added state, inserts. E.g. a row with AreaID 7 and no
                // state updates area 7.
                if (rid == "" || rid == "0" || state == "added" || state == "add")
                {
                    // The batch ends with select @@IDENTITY, so the new AreaID comes back and
                    // becomes the result.
                    id = DBSys.ExecuteWithid("insert into TArea (AreaName,UpAreaID) values(@AreaName,@UpAreaID) select @@IDENTITY", ht).ToString();
                }
                else
                {
                    ht["AreaID"] = rid;
                    DBSys.Execute("update TArea set AreaName=@AreaName,UpAreaID=@UpAreaID where AreaID=@AreaID", ht);
                    id = rid;
                }
            }
            foreach (string rid in APRows.ToIds(Removed, "AreaID"))
                Remove(rid);
            // Only the last saved row's id is returned. Deletions do not change it, and it stays
            // "" when no row was inserted or updated.
            return id;
        }

        private void Remove(string id)
        {
            Hashtable ht = new Hashtable();
            ht["AreaID"] = id;
            DBSys.Execute("delete TArea where AreaID=@AreaID", ht);
            // Controllers of the deleted area are moved to area 0 so they keep a valid area.
            DBSys.Execute("update TControl set AreaID=0 where AreaID=@AreaID", ht);
        }
    }
}
