/*
 * Forwards job lookups, searches, removals and saves to the object returned by
 * ServiceInterface.GetService() and returns its strings unchanged.
 */
namespace AcsBS
{
	public class DaJob
    {
        public string GetJob(object id)
        {
            return ServiceInterface.GetService().GetJob(id);
        }
        public string GetJobs()
        {
            return ServiceInterface.GetService().GetJobs();
        }
        public string GetJobs_J()
        {
            return ServiceInterface.GetService().GetJobs_J();
        }
        /// <summary>
        /// The page is built with an empty string as the user id. As elsewhere, the sort values
        /// come before Index and Size in the constructor.
        /// </summary>
        public string SearchJobs(object Key, object Index, object Size, object SortField, object SortOrder)
        {
            WebServer.APPage apPage = new WebServer.APPage("", Key, SortField, SortOrder, Index, Size, null, null, null, null);
			return ServiceInterface.GetService().SearchJobs(apPage);
        }
		public string RemoveJob(object id)
        {
            return ServiceInterface.GetService().RemoveJob(id);
        }
        public string SaveJob(object data)
        {
            return ServiceInterface.GetService().SaveJob(data);
        }

    }
}
