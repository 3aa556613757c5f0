/*
 * Serves job titles from TJob through DALJob. The paged list, single-job and delete calls return
 * JSON text, and the plain lookups return ArrayLists. SaveData accepts a JSON string, one row or a
 * row list through APRows. It saves or deletes each row, then deletes the ids in removed.
 */
using System.Collections;
using WebServer;

namespace AcsSystem
{
    /// <summary>
    /// 岗位（职务）服务，数据在 TJob，由 DALJob 读写
    /// </summary>
    public class APJob
    {
        private Mediator mediator;

        public APJob(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 按关键字分页查询岗位，返回 {"total","data"}
        /// </summary>
        public string GetLikeData(APPage page)
        {
            Hashtable data = new Hashtable();
            data["key"] = page.Key;
            data["index"] = page.Index;
            data["size"] = page.Size;
            data["sortField"] = page.Sortfield;
            data["sortOrder"] = page.Sortorder;
            // The page's keyword, position and sort settings are passed under fixed keys.
            return APExternal.Encode(DALJob.GetLikeJobByCondition(data));
        }

        /// <summary>
        /// 一个岗位（无则为空对象）
        /// </summary>
        public string GetJob(object id)
        {
            string sid = APExternal.ToString(id, "");
            // A null or blank id returns an encoded empty Hashtable without querying.
            if (sid == "") return APExternal.Encode(new Hashtable());
            // Only the first matching record is encoded.
            return APExternal.Encode(DBUtil.GetFirstRec(DALJob.GetJobById(sid)));
        }

        /// <summary>
        /// 删除岗位（id 可逗号分隔），返回删除的个数
        /// </summary>
        public string RemoveData(object Id)
        {
            int n = 0;
            // Accepts "3,5", a JSON array or an ArrayList. E.g. "3, 5" deletes 3 and 5 and returns
            // "2". The count is of ids passed on, not of rows actually removed.
            foreach (string id in APRows.ToIds(Id, "JobID"))
            {
                DALJob.DeleteJob(id);
                n++;
            }
            return n.ToString();
        }

        /// <summary>
        /// 保存岗位：新增（无 id）或修改；_state=removed 的行和 removed 列表里的行被删除。返回最后保存的岗位ID
        /// </summary>
        public string SaveData(object data, ArrayList removed)
        {
            string id = "";
            foreach (object o in APRows.ToRows(data))
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                // Unlike the area and department saves, any non-empty id, including "0", is sent
                // as an update key. _state only matters for removal.
                string rid = APExternal.ToString(row["id"] ?? row["JobID"], "");
                if (APRows.IsRemoved(row))
                {
                    if (rid != "") DALJob.DeleteJob(rid);
                    continue;
                }
                Hashtable job = new Hashtable();
                job["JobName"] = APExternal.ToString(row["JobName"], "");
                if (rid != "") job["id"] = rid;
                string saved = DALJob.SaveJob(job);
                // New rows take the id DALJob returns, and existing rows keep their own.
                id = rid != "" ? rid : saved;
            }
            if (removed != null)
            {
                foreach (string rid in APRows.ToIds(removed, "JobID"))
                    DALJob.DeleteJob(rid);
            }
            return id;
        }

        /// <summary>
        /// 岗位列表（id 为空取全部）
        /// </summary>
        public ArrayList GetData(string id)
        {
            return DALJob.GetJobById(id);
        }

        /// <summary>
        /// 岗位列表，另加“全部岗位”(JobID=-1)
        /// </summary>
        public ArrayList GetData_J(string id)
        {
            return DALJob.GetById_J(id);
        }
    }
}
