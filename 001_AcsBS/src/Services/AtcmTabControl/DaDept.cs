/*
 * Forwards department lookups and saves to the object returned by ServiceInterface.GetService()
 * and returns its strings unchanged. SaveDeptartment passes the changed and removed data on as
 * untyped objects.
 */
namespace AcsBS
{
    public class DaDept
    {
        public string GetDepts()
        {
            return ServiceInterface.GetService().GetDepts();
        }
        public string GetDepts_D()
        {
            return ServiceInterface.GetService().GetDepts_D();
        }
        public string GetDeptAll()
        {
            return ServiceInterface.GetService().GetDeptAll();
        }
        public string SaveDeptartment(object data,object Removed)
        {
            return ServiceInterface.GetService().SaveDepartment(data,Removed);
        }
     

    }
}
