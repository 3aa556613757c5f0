/*
 * Base class for the memory caches. Load starts one background loop that calls QueryData, and
 * subclasses fill the shared Data, DataList or ArrData collections there. With IsTask true, the
 * loop calls QueryData again every taskInterval milliseconds. With IsTask false, it stops after
 * the first call that does not throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 任务处理基类
    /// </summary>
    public class MemoryTask
        {
        protected DataTable data = new DataTable();
        protected bool isStart = false;
        /// <summary>
        /// Milliseconds between loop passes; 60000 is one minute.
        /// </summary>
        protected int taskInterval = 60000;
        bool isTask = false;//等于true为任务，等于false为监听异步
        /// <summary>
        /// Main cache keyed by strings. The subclasses insert keys made of a column name, an
        /// underscore and a value.
        /// </summary>
        protected Dictionary<string, Hashtable> Data = new Dictionary<string, Hashtable>();
        /// <summary>
        /// Column names used as keys when Data is built. Subclasses read them back by position.
        /// </summary>
        protected List<string> DictionaryName = new List<string>();//加载时缓存类型
        protected List<string[]> DictionaryListName = new List<string[]>();//加载时缓存类型
        protected List<Hashtable> ArrData = new List<Hashtable>();//所有实体
        protected Dictionary<string, List<Hashtable>> DataList = new Dictionary<string, List<Hashtable>>();
        protected string UpdateWhereID = "";
        public virtual void Load(bool IsTask = false)
            {
            isTask = IsTask;
            // isStart stops a second Load from starting another loop while one is running. The
            // mode set above still applies to the loop that is already running.
            if (!isStart)
                {
                isStart = true;
                ThreadPool.QueueUserWorkItem(QueryTask);
                }

            }
        private void QueryTask(object o)
            {
            while (isStart)//启动服务器开始监视
                {
                try
                    {
                    QueryData();
                    // This line is skipped when QueryData throws, so in one-shot mode a failing
                    // call is retried after the next sleep.
                    isStart = isTask;
                    }
                catch (Exception ex)
                    {
                    }
                // The loop also sleeps after its last pass. In one-shot mode the worker therefore
                // ends taskInterval ms after QueryData, while isStart is already false.
                Thread.Sleep(taskInterval);
                }
            }



        /// <summary>
        /// 查询数据
        /// </summary>
        public virtual void QueryData()
            {
            }

        public virtual void Add(string whereID)
            {

            }
        public virtual void Delete(string whereID, bool isDelete = false)
            {
            DictionariesCache.Delete(Data, DictionaryName, whereID);

            }
        public virtual void Update(string whereID, Hashtable newData)
            {
            // When UpdateWhereID is left empty, as in every class here, Update does nothing.
            if (UpdateWhereID != "")
                DictionariesCache.Update(ref Data, UpdateWhereID, whereID, newData);
            }
        }
    }
