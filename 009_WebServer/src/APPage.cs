namespace WebServer
{
    /// <summary>
    /// 分页查询参数（页码从 0 开始；Size 为 0 时由调用方决定取全部）
    /// </summary>
    public class APPage
    {
        /// <summary>登录用户ID</summary>
        public string Userid = "";
        /// <summary>搜索关键字</summary>
        public string Key = "";
        /// <summary>排序字段</summary>
        public string Sortfield = "";
        /// <summary>排序方向 asc/desc</summary>
        public string Sortorder = "";
        /// <summary>页码（从 0 开始）</summary>
        public int Index = 0;
        /// <summary>每页条数</summary>
        public int Size = 0;
        /// <summary>部门ID（0 为全部）</summary>
        public int DeptID = 0;
        /// <summary>职务ID（0 为全部）</summary>
        public int JobID = 0;
        /// <summary>区域ID（0 为全部）</summary>
        public int AreaID = 0;
        /// <summary>部门ID列表（含下级，逗号分隔）</summary>
        public string StrDeptID = "";
        /// <summary>控制器ID列表（逗号分隔）</summary>
        public string StrControlID = "";
        /// <summary>由关键字换算出的卡号（DBSys.GetWG34CardNo）</summary>
        public string CardNo = "";
        /// <summary>附加的JSON条件</summary>
        public string Json = "";

        /// <summary>区域ID（同 AreaID）</summary>
        public int areaID
        {
            // Alias with no storage of its own; reading or writing it uses AreaID.
            get { return AreaID; }
            set { AreaID = value; }
        }

        public APPage()
        {
        }

        /// <summary>
        /// 由请求参数建立分页对象（参数名沿用调用方的命名参数写法）
        /// </summary>
        /// <param name="UserID">登录用户ID</param>
        /// <param name="AreaLike">搜索关键字</param>
        /// <param name="UserName">排序字段</param>
        /// <param name="Address">排序方向</param>
        /// <param name="Seledted">页码（从 0 开始）</param>
        /// <param name="PageSize">每页条数</param>
        /// <param name="Tag">部门ID</param>
        /// <param name="Name">职务ID</param>
        /// <param name="Value">区域ID</param>
        /// <param name="Item">附加的JSON条件</param>
        public APPage(object UserID, object AreaLike, object UserName, object Address, object Seledted, object PageSize,
            object Tag = null, object Name = null, object Value = null, object Item = null)
        {
            // Arguments map by position, and each falls back to "" or 0. StrDeptID, StrControlID
            // and CardNo are not set here; SearchCardEvent fills StrDeptID from DeptID.
            Userid = APExternal.ToString(UserID, "");
            Key = APExternal.ToString(AreaLike, "");
            Sortfield = APExternal.ToString(UserName, "");
            Sortorder = APExternal.ToString(Address, "");
            Index = APExternal.ToInt(Seledted, 0);
            Size = APExternal.ToInt(PageSize, 0);
            DeptID = APExternal.ToInt(Tag, 0);
            JobID = APExternal.ToInt(Name, 0);
            AreaID = APExternal.ToInt(Value, 0);
            Json = APExternal.ToString(Item, "");
        }
    }
}
