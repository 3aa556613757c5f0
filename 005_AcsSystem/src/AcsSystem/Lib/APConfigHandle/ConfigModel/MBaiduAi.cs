namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 百度ai接口设置
    /// </summary>
    public class MBaiduAi
    {
        /// <summary>
        /// 是否开启百度ai,1开启,0关闭
        /// </summary>
        public int IsOpen { get; set; }

         /// <summary>
        /// 百度ai的 apikey
        /// </summary>
        public string APIKEY { get; set; }

         /// <summary>
        /// 百度ai的 secretKey
        /// </summary>
        public string SECRETKEY { get; set; }

         /// <summary>
        /// 百度ai合成access_token
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// 百度ai合成access_token过期时间
        /// </summary>
        public string AccessTokenEndTime { get; set; }


    }
}
