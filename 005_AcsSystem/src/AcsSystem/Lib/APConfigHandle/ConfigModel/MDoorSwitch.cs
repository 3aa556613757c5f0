namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 门开关配置
    /// </summary>
    public class MDoorSwitch
    {

        /// <summary>
        /// 1:开
        /// </summary>
        public int OnOff { get; set; }

    }
}
