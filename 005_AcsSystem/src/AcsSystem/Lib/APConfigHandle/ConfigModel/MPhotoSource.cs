using System;

namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 照片来源配置
    /// </summary>
    public class MPhotoSource
    {

        /// <summary>
        /// 1:本地文件 2:远程图片库  3:网络文件
        /// </summary>
        public string Type { get; set; }

    }
}
