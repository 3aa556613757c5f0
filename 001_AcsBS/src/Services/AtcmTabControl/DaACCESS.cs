/*
 * Thin wrappers that forward access group, door and time-zone requests to the Mediator singleton
 * from ServiceInterface and return its string unchanged. Each call fetches the service anew
 * instead of holding it in a field. Methods that take a key, sort and DeptID/JobID filters first
 * pack them with the user ID into a WebServer.APPage, always with 0 for both integer arguments and
 * null for the last two. That page and the remaining arguments are then passed on.
 */
namespace AcsBS
{
    /// <summary>
    /// 门禁权限组/门权限 → ServiceInterface
    /// </summary>
	public class DaACCESS
    {
        public string GetAccessList()
        {
            return ServiceInterface.GetService().GetAccessList();
        }
        public string GetAccessListEmp()
        {
            return ServiceInterface.GetService().GetAccessListEmp();
        }
        public string GetAcsAndDoor()
        {
            return ServiceInterface.GetService().GetAcsAndDoor();
        }
        public string GetAcsDoorByEmp(string id)
        {
            return ServiceInterface.GetService().GetAcsDoorByEmp(id);
        }
        public string AddEmpToGetAccessList(string UserID)
        {
            return ServiceInterface.GetService().AddEmpToGetAccessList(UserID);
        }
        /// <summary>
        /// 权限组的门
        /// </summary>
        public string GetAccessDoors(string UserID, object key, object AcsID, object AreaSel, object sortField, object sortOrder, object DeptID, object JobID)
        {
            // AcsID and AreaSel are not part of the page; they go to GetAccess as separate
            // arguments.
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, 0, 0, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetAccess(apPage, AcsID, AreaSel);
        }
        public string SaveAccess(object data, object Removed)
        {
            return ServiceInterface.GetService().SaveAccess(data, Removed);
        }
        public string GetAllAccessDoor(string UserID, object key, object AcsID, object AreaSel, object sortField, object sortOrder, object action, object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, 0, 0, DeptID, JobID, null, null);
            // This builds the same page as GetAccessDoors and adds action. GetAllLiftAccessDoor
            // below differs only in calling the lift variant of the service.
            return ServiceInterface.GetService().GetAllAccessDoor(apPage, AcsID, AreaSel, action);
        }
        public string GetAllLiftAccessDoor(string UserID, object key, object AcsID, object AreaSel, object sortField, object sortOrder, object action, object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, 0, 0, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetAllLiftAccessDoor(apPage, AcsID, AreaSel, action);
        }
        public string GetAccessAllTzs(string UserID, object AcsID, object AreaSel)
        {
            // Here the user ID goes straight to the service and no APPage is built.
            return ServiceInterface.GetService().GetAccessAllTzs(UserID, AcsID, AreaSel);
        }
        public string GetLiftAccessAllTzs(string UserID, object AcsID, object AreaSel)
        {
            return ServiceInterface.GetService().GetLiftAccessAllTzs(UserID, AcsID, AreaSel);
        }
        public string GetAcsDoorsTz(string UserID, object key, object AcsID, object sortField, object sortOrder, object AcsList, object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrder, 0, 0, DeptID, JobID, null, null);
            // AcsList is forwarded alongside AcsID. This method takes no AreaSel.
            return ServiceInterface.GetService().GetAcsDoorsTz(apPage, AcsID, AcsList);
        }
        public string SaveAccessAllDoorTz(string UserID, object key, object AcsID, object selist, object AreaSel, object DeptID, object JobID)
        {
            // sortField and sortOrder are null here because this method does not receive them.
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, null, null, 0, 0, DeptID, JobID, null, null);
            return ServiceInterface.GetService().SaveAccessAllDoorTz(apPage, AcsID, selist, AreaSel);
        }
        public string SaveAccessAllLiftDoorTz(string UserID, object key, object AcsID, object selist, object AreaSel, object DeptID, object JobID, string DoorTzListJosn)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, null, null, 0, 0, DeptID, JobID, null, null);
            // The lift save goes to SaveDataLiftAcsTzIDTrees, and the door time-zone JSON string
            // is forwarded unparsed.
            return ServiceInterface.GetService().SaveDataLiftAcsTzIDTrees(apPage, AcsID, selist, AreaSel, DoorTzListJosn);
        }
    }
}
