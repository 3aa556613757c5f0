/*
 * Loads employee photos from ProjectData/EmpPhoto under the application base directory and returns
 * them as Base64. GetEmployeePhotoBase64 returns the file as it is. GetFaceEmpPhotoBase64 passes
 * files larger than FaceMaxBytes through Compress, which scales the image so its longer side is at
 * most FaceMaxSide pixels and re-encodes it as JPEG. Both return an empty string for a missing
 * name, a missing file or any exception.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace AcsSystem
{
    /// <summary>
    /// 员工照片（ProjectData/EmpPhoto/照片名）读取为 Base64，供人脸设备下发
    /// </summary>
    public static class APPhoto
    {
        /// <summary>
        /// 人脸设备可接收的照片大小上限（字节），超过时压缩
        /// </summary>
        public static int FaceMaxBytes = 200 * 1024;

        /// <summary>
        /// 人脸设备照片的最大边长（像素）
        /// </summary>
        public static int FaceMaxSide = 640;

        /// <summary>
        /// 照片文件路径
        /// </summary>
        public static string GetEmployeePhotoPath(string photoName)
        {
            // A null name yields the folder path itself, but both callers reject empty names
            // first.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectData", "EmpPhoto", photoName ?? "");
        }

        /// <summary>
        /// 照片原图的 Base64，无照片时为 ""
        /// </summary>
        public static string GetEmployeePhotoBase64(this string photoName)
        {
            try
            {
                if (string.IsNullOrEmpty(photoName)) return "";
                string path = GetEmployeePhotoPath(photoName);
                if (!File.Exists(path)) return "";
                return Convert.ToBase64String(File.ReadAllBytes(path));
            }
            catch
            {
                // Read errors, such as a locked file, give "" instead of throwing.
                return "";
            }
        }

        /// <summary>
        /// 人脸设备用照片的 Base64：超过 FaceMaxBytes 时缩到 FaceMaxSide 以内并存为 JPEG；无照片时为 ""
        /// </summary>
        public static string GetFaceEmpPhotoBase64(string photoName)
        {
            try
            {
                if (string.IsNullOrEmpty(photoName)) return "";
                string path = GetEmployeePhotoPath(photoName);
                if (!File.Exists(path)) return "";
                byte[] data = File.ReadAllBytes(path);
                // At or under the limit, the original bytes go out unchanged, whatever their
                // format.
                if (data.Length <= FaceMaxBytes) return Convert.ToBase64String(data);
                // A file that is not a readable image makes Compress throw, and the catch turns
                // that into "".
                return Convert.ToBase64String(Compress(data));
            }
            catch
            {
                return "";
            }
        }

        static byte[] Compress(byte[] data)
        {
            using (MemoryStream src = new MemoryStream(data))
            using (Image img = Image.FromStream(src))
            {
                // k never exceeds 1, so images are only ever shrunk. E.g. 4000x3000 gives k 0.16
                // and 640x480, while a large 500x400 file keeps its size and is only re-encoded.
                double k = Math.Min(1.0, (double)FaceMaxSide / Math.Max(img.Width, img.Height));
                // Each side is at least 1 pixel, so a very thin image cannot produce a zero-size
                // bitmap.
                int w = Math.Max(1, (int)(img.Width * k)), h = Math.Max(1, (int)(img.Height * k));
                using (Bitmap bmp = new Bitmap(w, h))
                {
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(img, 0, 0, w, h);
                    }
                    // When no JPEG encoder is listed, the default JPEG save is used. Otherwise the
                    // quality is set to 80.
                    ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    using (MemoryStream dst = new MemoryStream())
                    {
                        if (jpeg == null)
                        {
                            bmp.Save(dst, ImageFormat.Jpeg);
                        }
                        else
                        {
                            EncoderParameters ps = new EncoderParameters(1);
                            ps.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
                            bmp.Save(dst, jpeg, ps);
                        }
                        return dst.ToArray();
                    }
                }
            }
        }
    }
}
