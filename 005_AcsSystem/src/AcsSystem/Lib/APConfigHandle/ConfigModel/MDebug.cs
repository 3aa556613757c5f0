/*
 * Configuration model holding a single integer debug level.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 调试模式
    /// </summary>
    public class MDebug
    {
        public int level { get; set; }
    }
}
