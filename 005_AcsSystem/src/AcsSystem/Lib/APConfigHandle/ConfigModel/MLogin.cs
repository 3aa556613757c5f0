namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 注销模式配置
    /// </summary>
    public class MLogin
    {
        /// <summary>
        /// 0无，1单口登陆，2多口时互相注销 3.多口登录时直接拒绝
        /// </summary>
        public int MultiportLogin { get; set; }

        /// <summary>
        /// 0无，1开启，强制必须更改密码
        /// </summary>
        public int PasswordPolicy { get; set; }

        /// <summary>
        /// 1：开启
        /// </summary>
        public string IsDog { get; set; }


    }
}
