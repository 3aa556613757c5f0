/*
 * Plays the first DirectShow video input device through an AForge VideoSourcePlayer and grabs its
 * current frame as a Bitmap or as base64 text. OpenVideo lists the devices, stops any running
 * playback and starts the first device; its PictureBox argument is not used here. TestOpenVideo
 * opens the camera only when the player is not already running. GetSnap moves onto the player
 * control's own thread when needed and passes its result back through the strbase64 field. The
 * methods are virtual, so a subclass can swap in another camera backend.
 */
using System;
using System.Linq;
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
    public class VideoTool
    {
        //捕获设备集合
        private FilterInfoCollection videoDevices;
        //视频播放器
        private VideoSourcePlayer videoSourcePlayer = new VideoSourcePlayer();
        //摄像头抓取的base64
        private string strbase64 = "";

        public VideoTool()
        {

        }

        //获取摄像头
        public virtual void OpenVideo(PictureBox pb)
        {
            try
            {
                //查找可用的摄像头
                videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                // With zero devices the count is still logged, nothing is started and no exception
                // is raised.
                VideoToolLog.SetLog("查询到摄像头数量：" + videoDevices.Count);

                //视频源控件
                if (videoDevices.Count > 0)
                {
                    // When several cameras exist, only the first one enumerated is used.
                    VideoCaptureDevice videoSource = new VideoCaptureDevice(videoDevices[0].MonikerString);

                    // Playback is stopped and awaited so any earlier source has finished before
                    // the new one is assigned and started.
                    videoSourcePlayer.SignalToStop();
                    videoSourcePlayer.WaitForStop();

                    //设置视频源对象
                    videoSourcePlayer.VideoSource = videoSource;
                    //开始视频播放
                    videoSourcePlayer.Start();
                }
            }
            catch (Exception e)
            {
                //处理异常
                VideoToolLog.SetLog("初始化摄像头：" + e.Message);
            }
        }

        //测试获取摄像头
        public virtual bool TestOpenVideo(PictureBox pb)
        {
            try
            {
                // A running player counts as success without reopening; otherwise the result
                // depends on whether OpenVideo managed to start it.
                if (!videoSourcePlayer.IsRunning)
                {
                    this.OpenVideo(null);
                    if (videoSourcePlayer.IsRunning)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                VideoToolLog.SetLog("测试打开摄像头：" + e.Message);
            }
            return false;
        }

        //委托
        private delegate string FlushClient();

        //抓拍照片
        public virtual string GetSnap()
        {
            try
            {
                string strbase64 = "";

                // The delegate points back at this method. Invoke runs it on the control's thread,
                // where it takes the else branch and stores the frame in the field. Invoke waits
                // for that call, so the field is filled when it is read on the next lines.
                FlushClient fc = new FlushClient(GetSnap);
                if (videoSourcePlayer.InvokeRequired)
                {
                    videoSourcePlayer.Invoke(fc);
                    strbase64 = this.strbase64;
                }
                else
                {
                    // When the player is stopped, the method returns the empty string.
                    if (videoSourcePlayer.IsRunning)
                    {
                        this.strbase64 = this.ImgToBase64String(videoSourcePlayer.GetCurrentVideoFrame());
                        strbase64 = this.strbase64;
                    }
                }
                return strbase64;
            }
            catch (Exception e)
            {
                // Any exception gives an empty string and is not logged.
                return "";
            }
        }

        //关闭视频
        public virtual void VideoClose()
        {
            try
            {
                videoSourcePlayer.SignalToStop();
                videoSourcePlayer.WaitForStop();
            }
            catch
            {

            }

        }

        //得到bitmap
        public virtual Bitmap GetBitmapSnap()
        {
            try
            {
                // Null is returned both when the player is stopped and when no current frame is
                // available, and each case writes its own log message.
                if (videoSourcePlayer.IsRunning)
                {
                    //抓拍截图
                    Bitmap img = videoSourcePlayer.GetCurrentVideoFrame();
                    if (img != null)
                    {
                        VideoToolLog.SetLog("得到了数据");
                        return img;
                    }
                    else
                    {
                        VideoToolLog.SetLog("未得到数据");
                        return null;
                    }
                }
                else
                {
                    VideoToolLog.SetLog("未运行摄像头");
                }
            }
            catch (Exception e)
            {
                VideoToolLog.SetLog("测试抓拍：" + e.Message);
            }
            VideoToolLog.SetLog("无数据");
            return null;
        }
        /// <summary>
        /// Encodes the image as JPEG, while ImgToBase64String, the encoder GetSnap uses, writes
        /// PNG. A 20,000-byte JPEG gives 4 * ceil(20000 / 3) = 26,668 base64 characters.
        /// </summary>
        public virtual string bitmapToBase64(Bitmap bitmap)
        {
            string base64 = "";
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Jpeg);
                // The buffer is sized to the whole stream and read from position 0, because Save
                // leaves the position at the end.
                byte[] arr = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                ms.Close();
                base64 = Convert.ToBase64String(arr);
            }
            return base64;
        }

        //图片转换为base64
        protected virtual string ImgToBase64String(Bitmap bmp)
        {
            try
            {
                // A null frame is only logged here; the Save call below then throws, and the catch
                // returns an empty string.
                if (bmp == null)
                {
                    VideoToolLog.SetLog("转码：null");
                }
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                byte[] arr = new byte[ms.Length];
                ms.Read(arr, 0, arr.Length);
                ms.Close();
                string ret = Convert.ToBase64String(arr);
                return ret;
            }
            catch (Exception e)
            {
                // The full exception text is logged, not just its message.
                VideoToolLog.SetLog("转码：" + e);
                return "";
            }
        }
    }
}
