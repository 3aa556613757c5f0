/*
 * Reads and writes rows of the TJob table. Lookups return every job, or filter by JobID when an id
 * is given. GetLikeJobByCondition adds a name search, sorting and a result page, and SaveJob picks
 * insert or update from the id in the posted data.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using AcsLanguage;
using AcsSystem;

namespace WebServer
{
    public class DALJob
    {
        /// <summary>
        /// 删除岗位
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static void DeleteJob(string id)
        {
            string sql = "delete TJob where JobID=@JobID ";
            Hashtable ht = new Hashtable();
            ht["JobID"] = id;
            DBSys.Execute(sql, ht);
        }
        /// <summary>
        /// 根据岗位id获取岗位信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ArrayList GetJobById(string id)
        {
            string sql = @"select *, JobID as id from TJob ";
            Hashtable ht = new Hashtable();
            if (!string.IsNullOrEmpty(id))
            {
                sql = sql + " where JobID = @JobID";
                ht["JobID"] = id;
            }
            ArrayList list = DBSys.Select(sql, ht);           
            return list;
        }

        /// <summary>
        /// 根据id取出岗位
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ArrayList GetById_J(string id)
        {
            string sql = @"select *, JobID as id from TJob ";
            Hashtable ht = new Hashtable();
            if (!string.IsNullOrEmpty(id))
            {
                sql = sql + " where JobID = @JobID";
                ht["JobID"] = id;
            }

            // The synthetic entry with JobID -1 and a localized name is appended after the query
            // rows, so the list ends with an all-jobs choice even when TJob is empty.
            Hashtable hd = new Hashtable();
            hd.Add("JobName", ChangeLang.GetBackstageString("AllJob", "Backstage", ""));
            hd.Add("JobID", "-1");

            ArrayList list = DBSys.Select(sql, ht);           
            list.Add(hd);
            return list;
        }

        /// <summary>
        /// 根据查询条件查询岗位 页面加载的时候初始化   时间分页的时候每次执行   
        /// 传入的参数是：查询的条件（关键字：key可以为空）,index 页号 size 页大小
        /// 传出参数：page=page 返回分页对象
        /// 传出参数：InfoList=infoList 返回需要显示的人员信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static Hashtable GetLikeJobByCondition(Hashtable data)
        {
            string key = "";
            // Only a non-empty key adds the LIKE filter, which matches job names containing key
            // anywhere.
            if (APExternal.ToString(data["key"], "") != "")
                key = data["key"].ToString();
            APPage page = new APPage("", key, "", "", data["index"], data["size"], null, null, null, null);
            // data, now holding JobName as its default sort, is what DBUtil.GetsortOrder receives
            // below.
            data["defaultsort"] = "JobName";
            string selectSql = "select  *, JobID as id from TJob";
            Hashtable ht = new Hashtable();
            if (key != "")
            {
                selectSql += " where (JobName  like  '%' + @key + '%'\n)";
                ht["key"] = key;
            }
            selectSql = DBUtil.GetsortOrder(selectSql, data);
            ArrayList list = DBSys.Select(selectSql, ht);
            page.Size = 1000; //全部取 暂时不需要分页
            return DBUtil.GetSelectRs(list, page);
        }

        /// <summary>
        /// 保存岗位
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SaveJob(Hashtable data)
        {
            string sql = "";
            string id = "";
            try
            {
                // A missing or empty id means a new job, and the insert's trailing select returns
                // the new identity. An id key that holds null makes ToString throw; the catch then
                // returns an empty string, as it does for any database error.
                if (!data.Contains("id") || string.IsNullOrEmpty(data["id"].ToString()))
                {
                    //新增
                    sql = @"insert into TJob (JobName) values(@JobName) select @@IDENTITY";
                    
                }
                else
                {
                    //修改
                    sql = "update TJob set JobName=@JobName  where JobID=@id ";
                    id = data["id"].ToString();
                }
                // On the update path, the id read from data is replaced by whatever ExecuteWithid
                // returns.
                id = DBSys.ExecuteWithid(sql, data).ToString();
                return id;
            }
            catch (Exception ex)
            {
                return "";
            }
        }


    }
}
