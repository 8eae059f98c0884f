// Stand-in for AForge.Video and AForge.Video.DirectShow, with a webcam behind it. One video input
// device is listed only while the environment variable SELFUI_WEBCAM names it; once started it
// sends generated frames of the chosen resolution (640x480, 1280x720 or 1920x1080) until stopped.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame) { Frame = frame; }
        public Bitmap Frame { get; }
    }
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString) { MonikerString = monikerString; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category) : base(Devices(category)) { }

        private static List<FilterInfo> Devices(Guid category)
        {
            var devices = new List<FilterInfo>();
            string name = Environment.GetEnvironmentVariable("SELFUI_WEBCAM");
            if (category == FilterCategory.VideoInputDevice && !string.IsNullOrEmpty(name))
                devices.Add(new FilterInfo(name));
            return devices;
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(int width, int height) { FrameSize = new Size(width, height); }
        public Size FrameSize { get; }
    }

    public class VideoCaptureDevice
    {
        private Thread thread;
        private ManualResetEvent stopEvent;

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
        }

        /// <summary>
        /// This is a fixed list of three sizes; AForge's VideoCaptureDevice reads the capabilities
        /// from the device itself.
        /// </summary>
        public VideoCapabilities[] VideoCapabilities { get; } =
            { new VideoCapabilities(640, 480), new VideoCapabilities(1280, 720), new VideoCapabilities(1920, 1080) };
        public VideoCapabilities VideoResolution { get; set; }
        public string Source { get; set; }
        public event AForge.Video.NewFrameEventHandler NewFrame;

        public void Start()
        {
            if (thread != null && thread.IsAlive)
                return;
            Size size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            ManualResetEvent stop = stopEvent = new ManualResetEvent(false);
            thread = new Thread(() => Capture(size, stop)) { IsBackground = true };
            thread.Start();
        }

        public void SignalToStop() => stopEvent?.Set();

        public void WaitForStop()
        {
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        // The frame is disposed once the handlers return, so handlers copy what they keep.
        private void Capture(Size size, ManualResetEvent stop)
        {
            // Frames here are generated about every 100 ms rather than captured; AForge delivers
            // frames at the rate the device sends them.
            for (int n = 0; !stop.WaitOne(100); n++)
            {
                using (var frame = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(frame))
                    {
                        g.Clear(Color.FromArgb(90, 60 + n * 13 % 160, 40));
                        g.FillRectangle(Brushes.White, n * 31 % size.Width, size.Height / 4, size.Height / 4, size.Height / 2);
                    }
                    NewFrame?.Invoke(this, new AForge.Video.NewFrameEventArgs(frame));
                }
            }
        }
    }
}
