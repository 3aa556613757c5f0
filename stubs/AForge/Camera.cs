// Stand-in for AForge.NET's camera classes (AForge.Video.DirectShow, AForge.Controls; not served here) and for
// the camera itself: one video input device whose frames are drawn pictures. VideoSourcePlayer is a plain class,
// not a WinForms Control, so it runs without a display (InvokeRequired is false). Only the members 010_demo calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using AForge.Video;

namespace AForge.Video
{
    /// <summary>
    /// 视频源
    /// </summary>
    public interface IVideoSource
    {
        void Start();
        void SignalToStop();
        void WaitForStop();
        bool IsRunning { get; }
    }
}

namespace AForge.Video.DirectShow
{
    /// <summary>
    /// 设备类别
    /// </summary>
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    /// <summary>
    /// 设备信息
    /// </summary>
    public class FilterInfo
    {
        public string Name { get; private set; }
        public string MonikerString { get; private set; }

        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    /// <summary>
    /// 某一类别的设备: 视频输入有一个替身摄像头
    /// </summary>
    public class FilterInfoCollection
    {
        private readonly List<FilterInfo> list = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
            {
                list.Add(new FilterInfo("Camera stand-in", VideoCaptureDevice.StandInMoniker));
            }
        }

        public int Count
        {
            get { return list.Count; }
        }

        public FilterInfo this[int index]
        {
            get { return list[index]; }
        }
    }

    /// <summary>
    /// 摄像头: 640x480 的画面, 每次取帧画面不同
    /// </summary>
    public class VideoCaptureDevice : IVideoSource
    {
        internal const string StandInMoniker = "@device:pnp:\\\\?\\camera-stand-in";
        private volatile bool running;
        private int frameIndex;

        public VideoCaptureDevice(string deviceMoniker)
        {
            if (deviceMoniker != StandInMoniker)
            {
                throw new ArgumentException("No such camera: " + deviceMoniker);
            }
        }

        public void Start() { running = true; }
        public void SignalToStop() { running = false; }
        public void WaitForStop() { running = false; }
        public bool IsRunning { get { return running; } }

        internal Bitmap GetFrame()
        {
            if (!running)
            {
                return null;
            }
            int i = Interlocked.Increment(ref frameIndex);
            Bitmap bmp = new Bitmap(640, 480);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.FromArgb(40, 40, 40));
                g.FillEllipse(Brushes.Bisque, 220 + i % 20, 100, 200, 260);
            }
            return bmp;
        }
    }
}

namespace AForge.Controls
{
    /// <summary>
    /// 视频播放器
    /// </summary>
    public class VideoSourcePlayer
    {
        public IVideoSource VideoSource { get; set; }

        public bool IsRunning
        {
            get { return VideoSource != null && VideoSource.IsRunning; }
        }

        public bool InvokeRequired
        {
            get { return false; }
        }

        public object Invoke(Delegate method)
        {
            return method.DynamicInvoke();
        }

        public void Start()
        {
            if (VideoSource != null) VideoSource.Start();
        }

        public void SignalToStop()
        {
            if (VideoSource != null) VideoSource.SignalToStop();
        }

        public void WaitForStop()
        {
            if (VideoSource != null) VideoSource.WaitForStop();
        }

        /// <summary>
        /// 当前帧(未运行时为 null)
        /// </summary>
        public Bitmap GetCurrentVideoFrame()
        {
            var device = VideoSource as AForge.Video.DirectShow.VideoCaptureDevice;
            return device == null ? null : device.GetFrame();
        }
    }
}

// a namespace the callers import (using) without naming a type from it
namespace AForge { internal class NamespaceHolder { } }
