/*
 * Serves map and filter data by forwarding to the object returned by
 * ServiceInterface.GetService(). The map methods pass the user id, map id and size straight
 * through. Each filter lookup builds a WebServer.APPage with DeptID and JobID in its seventh and
 * eighth slots and calls the single GetFilter service method. The lookups differ only in a
 * category string and a boolean, and nothing is stored between calls.
 */
namespace AcsBS
{
    public class DaMap
    {
        /// <summary>
        /// nowMap defaults to an empty string, which is forwarded as it is when the caller gives
        /// none.
        /// </summary>
        public string GetMap(string nowMap="")
        {
            return ServiceInterface.GetService().GetMap(nowMap);

        }
        public string GetUserMapArry(string userid)
        {
            return ServiceInterface.GetService().GetUserMapArry(userid);
        }
        /// <summary>
        /// UpdateMapItemSize takes id and size as objects, while UpdateMapSize takes them as
        /// strings, and both return the service's string.
        /// </summary>
        public string UpdateMapItemSize(string userid , object id , object MapSize)
        {
            return ServiceInterface.GetService().UpdateMapItemSize(userid ,id, MapSize);
        }
        public string UpdateMapSize(string userid, string id, string MapSize)
        {
            return ServiceInterface.GetService().UpdateMapSize(userid, id, MapSize);
        }
        /// <summary>
        /// Always returns an empty string, because the service call's own outcome is not passed
        /// back.
        /// </summary>
        public string SaveFilter(string userid,object type,object id,object filter,string field)
        {
             ServiceInterface.GetService().SaveFilter(userid,type,id,filter,field);
             return "";
        }
        /// <summary>
        /// The paging slots are null here, DeptID and JobID fill the seventh and eighth constructor
        /// arguments, and GetFilter is asked for the Door category with false. Each No method below
        /// passes false for its category and each Sel method passes true.
        /// </summary>
        public string GetFilterDoorNo(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object  DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Door", false);
        }

        public string GetFilterDoorSel(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Door", true);
        }
        /// <summary>
        /// For the Control category, GetFilterControlSel passes true and GetFilterControlNo below
        /// passes false.
        /// </summary>
        public string GetFilterControlSel(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Control", true);
        }
        public string GetFilterControlNo(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Control", false);
        }
        /// <summary>
        /// For the Job category, the No variant passes false and the Sel variant passes true.
        /// </summary>
        public string GetFilterJobNo(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Job", false);
        }
        public string GetFilterJobSel(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Job", true);
        }

        /// <summary>
        /// For the EventType category, the Sel variant passes true, and GetFilterEventType, which
        /// has no suffix, passes false.
        /// </summary>
        public string GetFilterEventTypeSel(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "EventType", true);
        }
        public string GetFilterEventType(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "EventType", false);
        }
        /// <summary>
        /// The only filter lookup that fills the paging slots, putting Index and Size into the
        /// page. Its Sel counterpart leaves them null.
        /// </summary>
        public string GetFilterEmpNo(string UserID, object EventType, object Id,
                                     object Key, object sortField, object sortOrder,
                                     object Index, object Size, object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, Key, sortField, sortOrder, Index, Size, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Emp",false);
        }
        public string GetFilterEmpSel(string UserID, object EventType, object Id,
                                     object Key, object sortField, object sortOrder,
                                     object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, Key, sortField, sortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Emp", true);
        }

        /// <summary>
        /// Dept has only a Sel variant here, and it passes true.
        /// </summary>
        public string GetFilterDeptSel(string UserId, object EventType, object Id,
                                      object Key, object SortField, object SortOrder, object DeptID,
                                      object JobID)
        {

            WebServer.APPage apPage = new WebServer.APPage(UserId, Key, SortField, SortOrder, null, null, DeptID, JobID, null, null);
            return ServiceInterface.GetService().GetFilter(apPage, EventType, Id, "Dept", true);
        }
        /// <summary>
        /// deptList is forwarded beside the page, while DeptID, JobID, Index and Size travel inside
        /// it. The call goes to SearchCountEmps rather than GetFilter.
        /// </summary>
        public string SearchCountEmps(string UserID, object EventType, object Id, 
                                      object Key, object sortField, object sortOrder, 
                                      object Index, object Size, object deptList,
                                      object DeptID, object JobID)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, Key, sortField, sortOrder, Index, Size, DeptID, JobID, null, null);
            return ServiceInterface.GetService().SearchCountEmps(apPage, EventType,Id, deptList);
        }
    }
}
