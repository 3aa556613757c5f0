namespace WebSockeTool
{
    /// <summary>
    /// 身份证信息(回复给客户端的 JSON)
    /// </summary>
    public class JsonInfo
    {
        /// <summary>姓名</summary>
        public string Name { get; set; }
        /// <summary>性别</summary>
        public string Sex { get; set; }
        /// <summary>民族</summary>
        public string Nation { get; set; }
        /// <summary>出生日期 yyyyMMdd</summary>
        public string Born { get; set; }
        /// <summary>住址</summary>
        public string Address { get; set; }
        /// <summary>身份证号</summary>
        public string IDCardNo { get; set; }
        /// <summary>签发机关</summary>
        public string GrantDept { get; set; }
        /// <summary>有效期起 yyyyMMdd</summary>
        public string UserLifeBegin { get; set; }
        /// <summary>有效期止 yyyyMMdd</summary>
        public string UserLifeEnd { get; set; }
    }
}
