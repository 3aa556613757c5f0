/*
 * Plain model with two string properties, isOpen and times, and no logic.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// 自动计算考勤
    /// </summary>
    public class MAutomaticKQCalculation
    {
        public string isOpen { get; set; }
        public string times { get; set; }
    }
}
