/*
 * Serves department and job requests from the external interface. The query methods pass filters
 * from the request straight to the data-access layer. EditDept and EditJob bind an OperationType
 * together with the record. They add (1), update (2) or delete (3). After an add or update that
 * reports one row changed, they read back the record's ID and return it in a list. The caller
 * always receives a list, the delete result, false or null.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace UploadEvent
{
    public class InterfaceDeptJob
    {
        private DAInterfaceDeptJob dal = new DAInterfaceDeptJob();
        /// <summary>
        /// If the JSON or its Data is missing, an empty MDept is used instead, so the query runs
        /// with that object's default DeptID and Deptcode.
        /// </summary>
        public object QueryDept(string json)
        {
            var dataModel =JSON.JsonToModel<MCurrency.CDept>(json);
            if (dataModel == null || dataModel.Data==null)
            {
                dataModel=new MCurrency.CDept() { Data = new MDept() };
            }

            return dal.QueryDept(dataModel.Data.DeptID, dataModel.Data.Deptcode);
        }
        public object QueryJob()
        {
            return dal.QueryJob();
        }
        /// <summary>
        /// Returns false with a message when OperationType is 0, and the delete result for type 3.
        /// For types 1 and 2 it returns a list with one ID hashtable when exactly one row changed,
        /// and an empty list otherwise. Exceptions are logged and give null.
        /// </summary>
        public  object EditDept(string json,ref string mess)
        {
            try
            {
                var dataModel = new MCurrency.CDept();
                dataModel =JSON.JsonToModel<MCurrency.CDept>(dataModel, json);
                if (dataModel == null || dataModel.OperationType == 0)
                {
                    mess = "未提供参数OperationType";
                    return false;
                }
                var hashTable = new ArrayList();

                // A parent department code that resolves to an ID replaces UpDeptID before saving.
                // When the lookup returns "", the UpDeptID sent in the request is kept.
                if (!string.IsNullOrEmpty(dataModel.Data.UpDeptcode))
                {
                    string DeptID = dal.UpDeptcodeToDeptID(dataModel.Data.UpDeptcode);
                    if (DeptID!="")
                    {
                        dataModel.Data.UpDeptID = DeptID;
                    }
                    
                }
                
                if (dataModel.OperationType == 1)
                {
                    if (dal.AddDept(dataModel.Data) == 1)
                    {
                        Hashtable h = new Hashtable();
                        // The new or updated department's ID is looked up again from the saved
                        // data, because AddDept and UpdateDept only return an affected-row count.
                        h["ID"] = dal.QueryDeptID(dataModel.Data);
                        hashTable.Add(h);
                    }
                }else if (dataModel.OperationType == 2)
                {
                    if (dal.UpdateDept(dataModel.Data) == 1)
                    {
                        Hashtable h = new Hashtable();
                        h["ID"] = dal.QueryDeptID(dataModel.Data);
                        hashTable.Add(h);
                    }
                }else if (dataModel.OperationType == 3)
                {
                    return dal.DeleteDept(dataModel.Data);
                }
                return hashTable;
            }
            catch(Exception e)
            {
                UploadLog.SetLog("EditDept：" + e.Message);
            }
            return null;
        }
        /// <summary>
        /// Follows the same flow as EditDept. The ID is read back by JobName, so the returned ID is
        /// the one that the data layer finds for that name.
        /// </summary>
        public object EditJob(string json, ref string mess)
        {
            try
            {
                var dataModel = new MCurrency.CJob();
                dataModel =JSON.JsonToModel<MCurrency.CJob>(dataModel, json);
                if (dataModel == null || dataModel.OperationType == 0)
                {
                    mess = "未提供参数OperationType";
                    return false;
                }
                var hashTable = new ArrayList();

                if (dataModel.OperationType == 1)
                {
                    if (dal.AddJob(dataModel.Data) == 1)
                    {
                        Hashtable h = new Hashtable();
                        h["ID"] = dal.QueryJobID(dataModel.Data.JobName);
                        hashTable.Add(h);
                    }
                }else if(dataModel.OperationType == 2)
                {
                    if (dal.UpdateJob(dataModel.Data) == 1)
                    {
                        Hashtable h = new Hashtable();
                        h["ID"] = dal.QueryJobID(dataModel.Data.JobName);
                        hashTable.Add(h);
                    }
                }else if (dataModel.OperationType == 3)
                {
                    return dal.DeleteJob(dataModel.Data);
                }
                return hashTable;
            }
            catch (Exception e)
            {
                UploadLog.SetLog("EditJob：" + e.Message);
            }
            return null;
        }

    }
}
