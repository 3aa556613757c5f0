namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// 默认开门时间的
    /// </summary>
    public class MDefaultOpenTime
    {
        /// <summary>
        /// 闸机
        /// </summary>
        public int Gate { get; set; }
        /// <summary>
        /// 门子
        /// </summary>
        public int Door1 { get; set; }
        /// <summary>
        /// 门子
        /// </summary>
        public int Door2 { get; set; }
        /// <summary>
        /// 门禁
        /// </summary>
        public int Door4 { get; set; }
        /// <summary>
        /// http
        /// </summary>
        public int Http { get; set; }
        /// <summary>
        /// lift
        /// </summary>
        public int Lift { get; set; }



    }
}
