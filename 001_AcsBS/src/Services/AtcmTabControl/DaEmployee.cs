/*
 * Carries employee and visitor operations from the web layer to the back end. Most methods forward
 * to the object returned by ServiceInterface.GetService(). The two visitor searches instead call
 * WebServer.DALEmployee directly and encode its Hashtable themselves. Paged searches wrap their
 * paging values in a WebServer.APPage, batch saves accept an ArrayList or anything
 * APExternal.ToArrayList converts, and no state is kept between calls.
 */
using System.Collections;
using System.Web;

namespace AcsBS
{
	public class DaEmployee
    {
		/// <summary>
		/// APPage takes sortField and sortOrder before index and size. DeptSelect, inside,
		/// onlylogOff, patchEmpCode and isDesc stay outside the page and are forwarded in that
		/// order, with isDesc defaulting to 0.
		/// </summary>
		public string SearchEmps(string UserID,object key,object DeptSelect,object index,object size,object sortField,object sortOrder,object inside,object onlylogOff,object patchEmpCode,int isDesc = 0)
        {
            	WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField,sortOrder, index, size,null,null,null,null);
            return ServiceInterface.GetService().SearchEmps(apPage ,DeptSelect , inside , onlylogOff , patchEmpCode , isDesc);
        }

        /// <summary>
        /// Bypasses the service object: the JSON filter is attached to the page through its Json
        /// property, then WebServer.DALEmployee.SearchVisitor is called with two null arguments and
        /// the Hashtable it returns is encoded here.
        /// </summary>
        public string SearchVisitor(string UserID,object key, string json, object index, object size, object sortField, object sortOrder, int isDesc = 0)
        {            
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
            apPage.Json = json;
            System.Collections.Hashtable result = WebServer.DALEmployee.SearchVisitor(apPage, null, null, isDesc);
            return APExternal.Encode(result);
        }

		/// <summary>
		/// Takes the same direct path as SearchVisitor, but the date range goes to
		/// SearchVisitorNote as separate arguments instead of through apPage.Json.
		/// </summary>
		public string SearchVisitorNote(string UserID,object key, object index, object size, object sortField, object sortOrder, string frmdate, string enddate, int isDesc = 0)
		{
			WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, index, size, null, null, null, null);
			System.Collections.Hashtable h = WebServer.DALEmployee.SearchVisitorNote(apPage, null, null, frmdate, enddate, isDesc);
			return AcsBS.APExternal.Encode(h);
		}
		/// <summary>
		/// 重设员工编码
		/// </summary>
		public void ResetEmpID()
		{
            // Takes no arguments and calls the service method named ToResetEmpID.
            ServiceInterface.GetService().ToResetEmpID();
		}

		public string SearchEmpSm(string UserID,object key,object DeptSelect,object index,object size,object sortField,object sortOrder)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField,sortOrder, index, size,null,null,null,null);
            return ServiceInterface.GetService().SearchEmpSm(apPage ,DeptSelect);
        }
        /// <summary>
        /// GetEmp and GetWeChatEmp encode the service result before returning it, while
        /// BindWechatID returns the service string as it is.
        /// </summary>
        public string GetEmp(string id)
        {
            return APExternal.Encode(ServiceInterface.GetService().GetEmp(id));
        }

        public string GetWeChatEmp(string UserID,object key,object index,object size,object sortField,object sortOrder)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField,sortOrder, index, size,null,null,null,null);
            return APExternal.Encode(ServiceInterface.GetService().GetWeChatEmp(apPage));
        }

        public string BindWechatID(object emp, object wechatEmp)
        {
            return ServiceInterface.GetService().BindWechatID(emp, wechatEmp);
        }

        public void RemoveEmp(object Id)
        {
            ServiceInterface.GetService().RemoveEmp(Id);
        }
        public void AddBlackList(object Id,string user)
        {
            ServiceInterface.GetService().AddBlackList(Id,user);
        }
        /// <summary>
        /// The string-returning edit methods from here on return an empty string whatever the
        /// service did, except EditAll, which passes the service's result back.
        /// </summary>
        public string EditEmpsDept(string UserID,object DeptID, object data)
        {
            ServiceInterface.GetService().EditEmpsDept(UserID,DeptID, data);
            return "";
        }
        public string EditEmpsJob(string UserID,object JobID, object data)
        {
            ServiceInterface.GetService().EditEmpsJob(UserID,JobID, data);
            return "";
        }  
        public string EditAll(string UserID, object alldata ,object DeptList)
        {
            string Result = ServiceInterface.GetService().EditAll(UserID, alldata,DeptList);
            return Result;
        }             
        public string EditEmpsEndDate(string UserID,object EndDate, object data)
        {
            ServiceInterface.GetService().EditEmpsEndDate(UserID,EndDate, data);
            return "";
        }
        public string EditEmpsEnable(string UserID,object Enable, object data)
        {
            ServiceInterface.GetService().EditEmpsEnable(UserID,Enable, data);
            return "";
        }
        public string EditEmpsTimes(string UserID, object MaxNum, object data)
        {
            ServiceInterface.GetService().EditEmpsTimes(UserID, MaxNum, data);
            return "";
        }
        public string ClearEmpsTimes (string UserID, object data)
        {
            ServiceInterface.GetService().ClearEmpsTimes(UserID, data);
            return "";
        }
        public string SaveEmpAcs(string json)
        {
            return ServiceInterface.GetService().SaveEmpAcs(json);
        }
        /// <summary>
        /// If vData is already an ArrayList, that same object is passed on. Any other value,
        /// including null, goes through APExternal.ToArrayList.
        /// </summary>
        public string SaveEmpsCards(object vData)
        {
            return ServiceInterface.GetService().SaveEmpsCards(vData as ArrayList ?? APExternal.ToArrayList(vData));
        }
        /// <summary>
        /// Uses the same ArrayList conversion as SaveEmpsCards and forwards o alongside the list.
        /// </summary>
        public string SaveEmps(object vData,string WebPower,  string LoginUserID, HttpResponseBase Response, object o)
        {
            return ServiceInterface.GetService().SaveEmps(vData as ArrayList ?? APExternal.ToArrayList(vData),o);
        }

        public string SaveEmployeePhoto(object vData,object Id, string filePath)
        {
            return ServiceInterface.GetService().SaveEmployeePhoto(vData,Id, filePath);
        }
        public void BatchEditEmpsESDMode(string Mode, string jsonData)
        {
            ServiceInterface.GetService().BatchEditEmpsESDMode(Mode, jsonData);
        }

        /// <summary>
        /// data is passed by reference, so if BatchSaveEmps assigns a new list to it, the caller's
        /// variable sees that list. index and size are forwarded unchanged.
        /// </summary>
        public void ImportEmployee(ref System.Collections.ArrayList data, int index, int size)
        {
            ServiceInterface.GetService().BatchSaveEmps(ref data, index, size);
        }

		/// <summary>
		/// 離開操作
		/// </summary>
		public void LogOffEmp(ref System.Collections.ArrayList data, int index, int size)
		{
			// Passes the list by reference the same way ImportEmployee does, with index and size
			// unchanged.
			ServiceInterface.GetService().LogOffEmp(ref data, index, size);
		}

	}
}
