namespace WebServer.Model
{
    /// <summary>
    /// TEmpAccess 行：人员的权限组（Type 0=权限组）
    /// </summary>
    public class MTEmpAccess
    {
        public int EmployeeID { get; set; }
        public int AccessNID { get; set; }
        /// <summary>
        /// Type 0 means AccessNID is a permission-group id.
        /// </summary>
        public int Type { get; set; }
    }
}
