namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 日志配置
    /// </summary>
    public class MLog
    {
        /// <summary> 0关闭日志，1开启本地txt ，2json管理平台接口，3.本地txt +json管理平台接口</summary>
        public int IsStartLog { get; set; }
    }
}
