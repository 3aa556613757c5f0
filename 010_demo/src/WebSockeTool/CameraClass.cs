// Stand-in for CameraClass, the camera shown in a capture window on a Windows handle (absent): it keeps the
// window's size and saves a drawn picture of that size as the snapshot.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace WebSockeTool
{
    /// <summary>
    /// 摄像头窗口
    /// </summary>
    public class CameraClass
    {
        private int width, height;
        private bool running;

        /// <summary>
        /// handle, x and y are not used. Sizes below 1 become 1, since Bitmap throws on zero or
        /// negative sizes.
        /// </summary>
        public CameraClass(IntPtr handle, int x, int y, int width, int height)
        {
            this.width = Math.Max(width, 1);
            this.height = Math.Max(height, 1);
        }

        public void Start()
        {
            running = true;
        }

        public void Stop()
        {
            running = false;
        }

        /// <summary>
        /// 保存当前画面(png)
        /// </summary>
        public void SaveImage(string path)
        {
            // Throws unless Start has run and Stop has not.
            if (!running)
            {
                throw new InvalidOperationException("camera not started");
            }
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.FromArgb(40, 40, 40));
                    // A 300 by 200 image gives an ellipse at 100, 40 sized 100 by 100.
                    g.FillEllipse(Brushes.Bisque, width / 3, height / 5, width / 3, height / 2);
                }
                bmp.Save(path, ImageFormat.Png);
            }
        }
    }
}
