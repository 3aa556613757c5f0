using System;
using System.IO;

namespace WebServer.LkFace
{
    /// <summary>
    /// 照片文件读取（下发到人脸设备用）
    /// </summary>
    public static class GetImg
    {
        /// <summary>
        /// 读取照片文件为 base64；文件不存在或读取失败返回 ""
        /// </summary>
        public static string GetPhotobyte64(string photofile)
        {
            try
            {
                // A missing and an unreadable file both give "", so callers cannot tell the two
                // cases apart.
                if (string.IsNullOrEmpty(photofile) || !File.Exists(photofile)) return "";
                return Convert.ToBase64String(File.ReadAllBytes(photofile));
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
