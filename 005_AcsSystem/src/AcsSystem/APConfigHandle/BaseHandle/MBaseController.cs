/*
 * Plain model of four int settings, an auto-download flag and three fire-alarm linkage values,
 * with no behaviour.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class MBaseController
    {
        public int IsAutoDownload { get; set; }
        public int IsLinkageFireAlarm { get; set; }
        public int IsLinkageAllFireAlarm { get; set; }
        public int LinkageFireAlarmType { get; set; }
    }
}
