/*
 * Configuration model with one integer flag for active pulling.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MPullCmd
    {
        /// <summary>
        /// 开启主动拉取
        /// </summary>
        public int IsStartPull { get; set; }
    }
}
