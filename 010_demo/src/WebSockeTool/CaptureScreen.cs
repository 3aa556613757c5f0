/*
 * Shows a camera in a PictureBox through a CameraClass object and takes snapshots by way of a file
 * on disk, in place of the player used by the base VideoTool. The camera is bound to the box's
 * window handle and covers the whole box. The shared camera field is set only by OpenVideo or
 * TestOpenVideo, so one of them must run before the other methods; until then their calls fail
 * inside their own catch blocks. For a snapshot, the camera saves "1.png" in the application base
 * directory, and that file is read back and returned as base64 text or as a Bitmap.
 */
using System;
using System.Windows.Forms;
using AForge;
using AForge.Controls;
using AForge.Video;
using AForge.Video.DirectShow;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;
/*摄像头工具类*/
namespace WebSockeTool
{
    //摄像头工具类
    public class CaptureScreen : VideoTool
    {
        //摄像头对象
        private CameraClass camera;
        //获取摄像头
        public override void OpenVideo(PictureBox pb)
        {
            int width = 0, height = 0, x = 0, y = 0;
            x = 0;
            y = 0;
            width = pb.Width;
            height= pb.Height;
            // The drawing area starts at the box's top-left corner and has the box's size, so a
            // 640x480 box gives the region 0,0,640,480; any earlier camera is not stopped before
            // the field is replaced.
            camera = new CameraClass(pb.Handle, x, y, width, height);
            camera.Start();
        }

        //测试获取摄像头
        public override bool TestOpenVideo(PictureBox pb)
        {
            try
            {
                int width = 0, height = 0, x = 0, y = 0;
                x = 0;
                y = 0;
                width = pb.Width;
                height = pb.Height;
                // This inner catch ignores a failed Stop, including the first call when camera is
                // still null, so a new camera is still created.
                try
                {
                    camera.Stop();
                }
                catch
                {

                }
                camera = new CameraClass(pb.Handle, x, y, width, height);
                camera.Start();
                return true;
            }
            catch (Exception e)
            {
                // A failure in building or starting the camera ends up here, and the method
                // returns false.
                VideoToolLog.SetLog("TestOpenVideo测试打开摄像头：" + e.Message);
            }
            return false;
        }

        //关闭视频
        public override void VideoClose()
        {
            try
            {
                // Any exception, including a null camera before OpenVideo has run, is ignored.
                GC.Collect();
                camera.Stop();
            }
            catch
            {

            }

        }

        //抓拍照片
        public override string GetSnap()
        {
            try
            {
                string strbase64 = "";

                // Both snapshot methods write this same path, so each call overwrites the previous
                // image.
                string path = AppDomain.CurrentDomain.BaseDirectory + "1.png";
                camera.SaveImage(path);

                byte[] data = GetPhoto(path);
                strbase64= Convert.ToBase64String(data);
                return strbase64;
            }
            catch (Exception e)
            {
                VideoToolLog.SetLog("GetSnap测试打开摄像头：" + e.Message);
            }
            return "";
        }

        //得到bitmap
        public override Bitmap GetBitmapSnap()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "1.png";
                camera.SaveImage(path);

                // If the file can't be read, GetPhoto gives an empty array, the Bitmap constructor
                // throws, and the catch below logs the error and returns null.
                Bitmap img = BytesToBitmap(GetPhoto(path));
                return img;
            }
            catch (Exception e)
            {
                VideoToolLog.SetLog("测试抓拍：" + e.Message);
            }
            VideoToolLog.SetLog("无数据");
            return null;
        }

        /// <summary>
        /// Any read error gives a zero-length array instead of an exception.
        /// </summary>
        public byte[] GetPhoto(String path)
        {
            try
            {
                byte[] data = new byte[0];
                data = System.IO.File.ReadAllBytes(path);
                return data;
            }
            catch
            {
                return new byte[0];
            }
        }
        public Bitmap BytesToBitmap(byte[] Bytes)
        {
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream(Bytes);
                // The image is copied into a second Bitmap so the result stays usable after the
                // finally block closes the stream it was decoded from.
                return new Bitmap((Image)new Bitmap(stream));
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
