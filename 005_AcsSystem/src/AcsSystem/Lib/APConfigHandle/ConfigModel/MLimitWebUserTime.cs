namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// web端用户使用限制时间
    /// </summary>
    public class MLimitWebUserTime
    {

        /// <summary>
        /// 是否开启
        /// </summary>
        public string isLimit { get; set; }


    }
}
