namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 温度显示范围
    /// </summary>
    public class MTemperature
    {
        /// <summary>
        /// 报警持续时间
        /// </summary>
        public int AlarmTime { get; set; }

        /// <summary>
        /// 温度异常值
        /// </summary>
        public double OutliersTemperature { get; set; }
    }
}
