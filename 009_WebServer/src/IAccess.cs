using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 权限组业务（APAccess 实现，Mediator 持有）：查询、保存
    /// </summary>
    public interface IAccess
    {
        ArrayList GetAllData();
        ArrayList GetAllDataEmp();
        string GetAccess(APPage page, object AcsID, object AreaSel);
        /// <summary>
        /// Both arguments are untyped, and their shape is set by the implementation.
        /// </summary>
        string SaveData(object data, object Removed);
    }
}
