using AForge.Video;
using AForge.Video.DirectShow;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Manager.CameraHandlers
{
    /// <summary>
    /// Singleton around the first DirectShow video input device, reached through AForge.
    /// </summary>
    public class LogitechCameraHandler
    {
        private static readonly Lazy<LogitechCameraHandler> _instance = new Lazy<LogitechCameraHandler>(() => new LogitechCameraHandler(), true);
        public static LogitechCameraHandler Instance => _instance.Value;

        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoDevice;
        private VideoCapabilities[] videoCapabilities;

        private Bitmap currentFrame;
        private Bitmap snapshotFrame;
        private readonly object snapshotLock = new object();

        private Stopwatch frameStopwatch;
        private int frameCount = 0;
        private double currentFps = 0;

        public event Action<Bitmap> OnFrameReceived;
        public event Action<Bitmap> OnSnapshot;
        public event Action<double> OnFpsUpdated;

        private LogitechCameraHandler()
        {
            frameStopwatch = new Stopwatch();
        }

        public CameraHandlerResult Connect()
        {
            // Only the first device found is used. A device already connected is stopped first.
            Disconnect();
            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);

            if (videoDevices.Count == 0)
                return new CameraHandlerResult { Success = false, Data = null, Message = "Webcam bulunamadı" };

            videoDevice = new VideoCaptureDevice(videoDevices[0].MonikerString);

            videoCapabilities = videoDevice.VideoCapabilities;

            if (videoCapabilities != null && videoCapabilities.Length > 0)
            {

                // Only a 1280x720 capability is accepted, and a camera without one fails to
                // connect. If the device reports no capabilities at all, Connect still succeeds
                // but NewFrame is never subscribed, so no frames reach the events.
                videoDevice.VideoResolution = videoCapabilities.FirstOrDefault(f => f.FrameSize.Width == 1280 && f.FrameSize.Height == 720);

                if (videoDevice.VideoResolution == null)
                    return new CameraHandlerResult { Success = false, Data = null, Message = "Webcam canlı yayın çözünürlüğü bulunamadı" };

                videoDevice.NewFrame += VideoSource_NewFrame;
            }

            return new CameraHandlerResult { Success = true, Data = null, Message = "" };
        }

        public CameraHandlerResult Disconnect()
        {
            // Before Connect and after Disconnect, this method and the other calls report success
            // with a "not connected" message rather than failing.
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Data = null, Message = "Webcam bağlı değil" };

            // WaitForStop blocks until the capture thread has ended, so no NewFrame can arrive
            // after the handler is removed.
            videoDevice.SignalToStop();
            videoDevice.WaitForStop();
            videoDevice.Source = null;
            videoDevice.NewFrame -= VideoSource_NewFrame;
            videoDevice = null;

            return new CameraHandlerResult { Success = true, Data = null, Message = "" };
        }

        public CameraHandlerResult StartLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Data = null, Message = "Webcam bağlı değil" };

            videoDevice.Start();

            return new CameraHandlerResult { Success = true, Data = null, Message = "" };
        }

        public CameraHandlerResult StopLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Data = null, Message = "Webcam bağlı değil" };

            videoDevice.Stop();

            return new CameraHandlerResult { Success = true, Data = null, Message = "" };
        }

        public CameraHandlerResult TakePhoto()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Data = null, Message = "Webcam bağlı değil" };

            // OnSnapshot is raised synchronously with a copy of the latest frame, disposed once the
            // handlers return. If no frame has arrived yet, nothing is raised and success is still
            // returned.
            Bitmap frame;
            lock (snapshotLock)
                frame = snapshotFrame != null ? new Bitmap(snapshotFrame) : null;
            if (frame != null)
                using (frame)
                    OnSnapshot?.Invoke(frame);

            return new CameraHandlerResult { Success = true, Data = null, Message = "" };
        }

        /// <summary>
        /// Runs on AForge's capture thread. The event's frame belongs to AForge and is disposed
        /// after the handlers return, so it is copied first. The previous copies are disposed.
        /// </summary>
        public void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            currentFrame?.Dispose();
            currentFrame = new Bitmap(eventArgs.Frame);

            // A 1280x720 frame becomes 720x1280 after this rotation.
            if (currentFrame.Width > currentFrame.Height)
                currentFrame.RotateFlip(RotateFlipType.Rotate90FlipNone);

            // A separate copy for TakePhoto, so OnFrameReceived handlers never share the bitmap
            // that OnSnapshot hands out.
            lock (snapshotLock)
            {
                snapshotFrame?.Dispose();
                snapshotFrame = new Bitmap(currentFrame);
            }

            OnFrameReceived?.Invoke(currentFrame);
        }

        public void RotateImageIfNeeded(string filePath)
        {
            // Read from memory, so the file is not held open while it is saved over.
            using (var image = new Bitmap(new MemoryStream(File.ReadAllBytes(filePath))))
            {
                if (image.Width > image.Height)
                {
                    image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }

                using (var rotatedImage = (Bitmap)image.Clone())
                {
                    rotatedImage.Save(filePath);
                }
            }
        }
    }
}
