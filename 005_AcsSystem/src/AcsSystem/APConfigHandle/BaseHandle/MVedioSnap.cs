/*
 * Plain model with a single string property, SnapNameNo, and no logic.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// 视频抓拍
    /// </summary>
    public class MVedioSnap
    {
        public string SnapNameNo { get; set; }
    }
}
