/*
 * Plain settings model holding a single string property named px.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MPX
    {
        /// <summary>
        /// 分辨率
        /// </summary>
        public string px { get; set; }

    }
}
