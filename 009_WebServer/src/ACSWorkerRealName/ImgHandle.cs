/*
 * Static helpers for employee photo files. The read methods return a file's bytes or Base64 text,
 * and GetPhoto first finds the file by name in a folder; each read returns an empty value instead
 * of throwing. AddImg decodes an uploaded Base64 image, saves it as an intermediate JPEG and
 * passes that file to CompressImage, which writes the final file named by id. CompressImage halves
 * the picture and re-encodes it as JPEG, retrying at lower quality until the file fits a size
 * limit.
 */
using AcsSystem;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace ACSWorkerRealName
{
    public class ImgHandle
    {
        /// <summary>
        /// Any failure, such as a missing file, yields an empty array, so callers cannot tell a
        /// missing photo from an empty file.
        /// </summary>
        public static byte[] GetEmployeePhoto(string url)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(url);
                return bytes;
            }
            catch
            {
                return new byte[0];
            }
        }

        public static string GetEmployeePhotoBase64(string url)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(url);
                return Convert.ToBase64String(bytes);
            }
            catch
            {
                return "";
            }

        }

        public static string GetPhoto(string url,string name)
        {
            try
            {
                string[] files = Directory.GetFiles(url + "\\", name + ".*");
                List<string> strurllist = new List<string>();
                foreach (string a in files)
                {
                    strurllist.Add(a);
                }
                if (strurllist.Count > 0)
                {
                    // Only the first match is read, in whatever order Directory.GetFiles returns,
                    // so if both 1001.jpg and 1001.png exist, which one is read is not fixed.
                    byte[] bytes = File.ReadAllBytes(strurllist[0]);
                    return Convert.ToBase64String(bytes);
                }
                else
                    return "";
            }
            catch (Exception)
            {

                return "";
            }
        }

        /// <summary>
        /// url is joined by plain concatenation, so it must end with a path separator. Every
        /// failure is swallowed, and the caller gets no sign of whether the photo was saved.
        /// </summary>
        public static void AddImg(string url, string strbase64, string id)
        {
            try
            {
                //去除三种格式的图片头
                string src = strbase64.Replace("data:image/png;base64,", "");
                // Only the png, jpg and jpeg data-URL prefixes are removed; any other prefix stays
                // in the text and makes FromBase64String throw into the empty catch.
                src = src.Replace("data:image/jpg;base64,", "");
                src = src.Replace("data:image/jpeg;base64,", "");

                byte[] pByte;
                pByte = Convert.FromBase64String(src);
                System.IO.MemoryStream pStream = new System.IO.MemoryStream(pByte, 0, pByte.Length);
                pStream.Write(pByte, 0, pByte.Length);

                String dir = string.Format("{0}{1}", url, @"ProjectData\EmpPhoto\");
                // Every call overwrites the same intermediate 1.jpg, and that file is left in the
                // folder afterwards.
                String picPath = dir + @"1.jpg";
                String saveFilePath = dir + id + ".jpg";
                
                //照片
                Bitmap btm = new Bitmap(pStream);
                btm.Save(picPath,ImageFormat.Jpeg);


                pStream.Close();
                // Uses quality 90 with a 150 KB cap; because sfsc is true, an intermediate file
                // under 150 KB is copied to <id>.jpg unchanged.
                ImgHandle.CompressImage(picPath, saveFilePath, 90, 150, true);
            }
            catch
            {

            }
        }

        /// <summary>
        /// A folder is deleted recursively with its contents; a missing path or a failed delete is
        /// ignored.
        /// </summary>
        public static void DeleteFile(string path)
        {
            try
            {
                FileAttributes attr = File.GetAttributes(path);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    Directory.Delete(path, true);
                else
                    File.Delete(path);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 文件压缩 按给定的大小进行调整
        /// </summary>
        /// <param name="sFile">压缩的原始文件</param>
        /// <param name="dFile">存储的文件</param>
        /// <param name="flag">灰度[1-100]</param>
        /// <param name="size">目标文件大小上限[单位KB]</param>
        /// <param name="sfsc">是否是第一次调用</param>
        public static bool CompressImage(string sFile, string dFile, int flag = 90, int size = 300, bool sfsc = true)
        {
            Bitmap originalImage = null;
            try
            {
                using (var imageFromFile = Image.FromFile(sFile))
                {
                    ImageFormat thisFormat = imageFromFile.RawFormat;


                    // 获取文件的大小
                    FileInfo files = new FileInfo(sFile);

                    // This shortcut applies only on the first call: a source under size KB, e.g.
                    // 120 KB against the default 300, is copied as is with no resize or re-encode.
                    if (sfsc == true && files.Length < size * 1024)
                    {
                        files.CopyTo(dFile, true);
                        return true;
                    }
                    // The canvas is half the source in each dimension, using integer division,
                    // e.g. 800x600 gives w=400 and h=300.
                    int h = (int)(imageFromFile.Height) / 2;
                    int w = (int)(imageFromFile.Width) / 2;
                    int towidth = 0;
                    int toheight = 0;
                    Size size1 = new Size(imageFromFile.Width, imageFromFile.Height);
                    // Width > w holds for any positive width, so this branch is the usual path;
                    // both products share Width, so the test compares h with w. For 800x600, h=300
                    // < w=400, so toheight=300 and towidth=800*300/600=400, which fills the
                    // canvas.
                    if (size1.Width > h || size1.Width > w)
                    {
                        if ((size1.Width * h) > (size1.Width * w))
                        {
                            towidth = w;
                            toheight = (int)(w * size1.Height) / size1.Width;
                        }
                        else
                        {
                            toheight = h;
                            towidth = (int)(size1.Width * h) / size1.Height;
                        }
                    }
                    else
                    {
                        towidth = size1.Width;
                        toheight = size1.Height;
                    }
                    // The drawn rectangle is centred on the w by h canvas, and any margin it
                    // leaves shows the WhiteSmoke fill.
                    originalImage = new Bitmap(w, h);
                    Graphics g = Graphics.FromImage(originalImage);
                    g.Clear(Color.WhiteSmoke);
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(imageFromFile, new Rectangle((int)(w - towidth) / 2, (int)(h - toheight) / 2, towidth, toheight), 0, 0, imageFromFile.Width, imageFromFile.Height, GraphicsUnit.Pixel);
                    g.Dispose();
                    //设置图片压缩质量[灰度]
                    EncoderParameters encoderParams = new EncoderParameters();
                    long[] quality = new long[1];
                    quality[0] = flag;
                    EncoderParameter encoderParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                    encoderParams.Param[0] = encoderParam;
                    ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();//获得包含有关内置图像编码解码器的信息的对象。
                    ImageCodecInfo jpegICI = null;

                    for (int i = 0; i < arrayICI.Length; i++)
                    {
                        // Picks the encoder whose FormatDescription is "JPEG"; if none matches,
                        // the image is saved in the source's own format with no size check.
                        if (arrayICI[i].FormatDescription.Equals("JPEG"))
                        {
                            jpegICI = arrayICI[i];
                            break;
                        }
                    }
                    if (jpegICI != null)//设置JPEG编码
                    {
                        originalImage.Save(dFile, jpegICI, encoderParams);
                        // 如果 小于size KB 则return
                        FileInfo file = new FileInfo(dFile);
                        // If the file is too large, this retries with quality 10 lower (e.g. 90,
                        // then 80) and sfsc false, so the copy shortcut is skipped and dFile is
                        // rebuilt from sFile. The retry's result is ignored, and this call still
                        // returns true.
                        if (file.Length > 1024 * size)
                        {
                            flag -= 10;
                            CompressImage(sFile, dFile, flag, size, false);
                        }

                    }
                    else
                    {
                        originalImage.Save(dFile, thisFormat);
                    }
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (originalImage != null)
                {
                    originalImage.Dispose();
                }
            }
            return false;
        }
    }
}
