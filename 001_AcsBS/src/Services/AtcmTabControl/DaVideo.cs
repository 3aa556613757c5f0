namespace AcsBS
{
    /// <summary>
    /// 视频抓拍 → ServiceInterface
    /// </summary>
	public class DaVideo
    {
        /// <summary>
        /// 全部视频设备 JSON
        /// </summary>
        public string GetAllVideos()
        {
            return ServiceInterface.GetService().GetAllVideos();
        }
        /// <summary>
        /// 抓拍图 base64
        /// </summary>
        public string GetVideoSnapBase64(object VideoID)
        {
            return ServiceInterface.GetService().GetVideoSnapBase64(VideoID);
        }
    }
}
