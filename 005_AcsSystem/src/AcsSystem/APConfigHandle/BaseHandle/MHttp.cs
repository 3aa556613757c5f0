namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// Http总模型
    /// </summary>
    public class MHttp
    {
        /// <summary>
        /// Http
        /// </summary>
        public int CardTimesDefault { get; set; }
        /// <summary>
        /// HttpChinaCollect
        /// </summary>
        public string HttpChinaCollect { get; set; }
        /// <summary>
        /// UseCardTimes
        /// </summary>
        public bool UseCardTimes { get; set; }
        /// <summary>
        /// HttpAutoAddChinaCard
        /// </summary>
        public bool HttpAutoAddChinaCard { get; set; }
        /// <summary>
        /// CardTimesInOut
        /// </summary>
        public int CardTimesInOut { get; set; }
        /// <summary>
        /// CardTimesReset
        /// </summary>
        public int CardTimesReset { get; set; }
    }
}
