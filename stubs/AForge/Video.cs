// Stand-in for AForge.Video and AForge.Video.DirectShow (webcam). Declarations only until the
// "Cameras" issue.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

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
        public string MonikerString { get; set; }
    }

    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        public FilterInfoCollection(Guid category) : base(new List<FilterInfo>()) => throw new NotImplementedException("Cameras");
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker) => throw new NotImplementedException("Cameras");
        public VideoCapabilities[] VideoCapabilities { get; set; }
        public VideoCapabilities VideoResolution { get; set; }
        public string Source { get; set; }
        public event AForge.Video.NewFrameEventHandler NewFrame;
        public void Start() => throw new NotImplementedException("Cameras");
        public void Stop() => throw new NotImplementedException("Cameras");
        public void SignalToStop() => throw new NotImplementedException("Cameras");
        public void WaitForStop() => throw new NotImplementedException("Cameras");
    }
}
