/*
 * Plain settings model with the ints MonitoringObjects and TimingReload and the string times.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MUI
    {
        /// <summary>
        /// 监控对象个数
        /// </summary>
        public int MonitoringObjects { get; set; }
        public string times { get; set; }

        public int TimingReload { get; set; }
    }
}
