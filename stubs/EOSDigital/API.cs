// Stand-in for the missing part of the Canon EDSDK wrapper (EOSDigital.API) and for the Canon
// camera itself. A camera is present only while the environment variable SELFUI_CANON_CAMERA
// names it; it keeps its settings between sessions, shoots generated 3:2 landscape JPEGs and
// streams generated JPEG live-view frames.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using EOSDigital.SDK;

namespace EOSDigital.API
{
    public class CanonAPI : IDisposable
    {
        // One object per camera name, so that a camera keeps its settings from one session to the
        // next, as the real device does.
        private static readonly Dictionary<string, Camera> cameras = new Dictionary<string, Camera>();

        public List<Camera> GetCameraList()
        {
            var list = new List<Camera>();
            string name = Environment.GetEnvironmentVariable("SELFUI_CANON_CAMERA");
            if (string.IsNullOrEmpty(name))
                return list;
            lock (cameras)
            {
                if (!cameras.TryGetValue(name, out Camera camera))
                    cameras[name] = camera = new Camera();
                list.Add(camera);
            }
            return list;
        }

        /// <summary>
        /// Does nothing here, while the real CanonAPI shuts down the Canon SDK on Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public class Camera
    {
        private const int PhotoWidth = 1200, PhotoHeight = 800, LiveViewWidth = 600, LiveViewHeight = 400;

        private readonly Dictionary<PropertyID, object> settings = new Dictionary<PropertyID, object>();
        private readonly object sync = new object();
        private long freeBytes;
        private int fileNumber;
        private Thread liveViewThread;
        private ManualResetEvent liveViewStop;

        internal Camera() { }

        public bool SessionOpen { get; private set; }
        public event DownloadHandler DownloadReady;
        public event LiveViewUpdate LiveViewUpdated;
#pragma warning disable CS0067 // this camera never shuts down by itself
        public event StateChangeHandler StateChanged;
#pragma warning restore CS0067

        public void OpenSession()
        {
            // The host reports its free capacity anew in every session.
            freeBytes = 0;
            SessionOpen = true;
        }

        public void CloseSession()
        {
            StopLiveView();
            SessionOpen = false;
        }

        public object GetSetting(PropertyID propID)
        {
            lock (settings)
                return settings.TryGetValue(propID, out object value) ? value : null;
        }

        /// <summary>
        /// inParam is ignored and any value is stored unchecked, while the real wrapper passes both
        /// to the camera, which can refuse the value.
        /// </summary>
        public void SetSetting(PropertyID propID, object value, int inParam = 0)
        {
            CheckSession();
            lock (settings)
                settings[propID] = value;
        }

        /// <summary>
        /// Only keeps the product, while the real call reports the host's free space to the camera.
        /// </summary>
        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
            CheckSession();
            freeBytes = (long)bytesPerSector * numberOfFreeClusters;
        }

        public void StartLiveView()
        {
            CheckSession();
            lock (sync)
            {
                if (liveViewThread != null)
                    return;
                ManualResetEvent stop = liveViewStop = new ManualResetEvent(false);
                liveViewThread = new Thread(() =>
                {
                    for (int n = 0; !stop.WaitOne(200); n++)
                    {
                        using (var frame = new MemoryStream(Jpeg(LiveViewWidth, LiveViewHeight, n)))
                            LiveViewUpdated?.Invoke(this, frame);
                    }
                }) { IsBackground = true };
                liveViewThread.Start();
            }
        }

        /// <summary>
        /// LVOff is ignored here, while in the real wrapper it chooses whether the camera's
        /// live-view output is switched off.
        /// </summary>
        public void StopLiveView(bool LVOff = true)
        {
            Thread thread;
            lock (sync)
            {
                thread = liveViewThread;
                liveViewThread = null;
                liveViewStop?.Set();
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        /// <summary>
        /// Shoots one photo. Saved to the host, it is announced through DownloadReady on another
        /// thread; saved to the camera's card only, nothing is raised.
        /// </summary>
        public void TakePhotoShutter()
        {
            CheckSession();
            object saveTo = GetSetting(PropertyID.SaveTo);
            bool toHost = saveTo is int target && target != (int)SaveTo.Camera;
            if (toHost && freeBytes <= 0)
                throw new InvalidOperationException("Host capacity not set");
            int number = Interlocked.Increment(ref fileNumber);
            var info = new DownloadInfo { FileName = $"IMG_{number:D4}.JPG", Data = Jpeg(PhotoWidth, PhotoHeight, number) };
            if (toHost)
                ThreadPool.QueueUserWorkItem(_ => DownloadReady?.Invoke(this, info));
        }

        /// <summary>
        /// Writes bytes held in memory, while the real call transfers the image from the camera.
        /// </summary>
        public void DownloadFile(DownloadInfo Info, string directory)
        {
            File.WriteAllBytes(Path.Combine(directory, Info.FileName), Info.Data);
        }

        private void CheckSession()
        {
            if (!SessionOpen)
                throw new InvalidOperationException("Camera session is not open");
        }

        private static byte[] Jpeg(int width, int height, int n)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.FromArgb(40, 60 + n * 17 % 160, 110));
                    g.FillEllipse(Brushes.White, n * 23 % width, height / 3, height / 3, height / 3);
                }
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }

    public class DownloadInfo
    {
        public string FileName { get; set; }
        internal byte[] Data { get; set; }
    }

    /// <summary>
    /// A named camera value; IntValue is the name's place in its table.
    /// </summary>
    public class CameraValue
    {
        public string StringValue { get; private set; }
        /// <summary>
        /// In the real value tables IntValue is the camera's own property code, not a position in a
        /// list.
        /// </summary>
        public int IntValue { get; private set; }

        internal static CameraValue Find(string[] names, string value)
        {
            int index = Array.IndexOf(names, value);
            if (index < 0)
                throw new ArgumentException($"Unknown camera value: {value}");
            return new CameraValue { StringValue = value, IntValue = index };
        }
    }

    public static class ISOValues
    {
        private static readonly string[] Names = { "Auto", "50", "100", "125", "160", "200", "250", "320", "400", "500", "640", "800", "1000", "1250", "1600", "2000", "2500", "3200", "4000", "5000", "6400", "12800", "25600" };
        public static CameraValue GetValue(string value) => CameraValue.Find(Names, value);
    }

    public static class AEModeValues
    {
        private static readonly string[] Names = { "P", "Tv", "Av", "Manual", "Bulb", "A-DEP", "DEP", "Custom", "Lock", "Green", "NightPortrait", "Sports", "Portrait", "Landscape", "Closeup", "FlashOff", "CreativeAuto", "SceneIntelligentAuto" };
        public static CameraValue GetValue(string value) => CameraValue.Find(Names, value);
    }

    public static class AvValues
    {
        private static readonly string[] Names = { "1.2", "1.4", "1.6", "1.8", "2", "2.2", "2.5", "2.8", "3.2", "3.5", "4", "4.5", "5", "5.6", "6.3", "7.1", "8", "9", "10", "11", "13", "14", "16", "18", "20", "22" };
        public static CameraValue GetValue(string value) => CameraValue.Find(Names, value);
    }

    public static class ExpCompValues
    {
        private static readonly string[] Names = { "-3", "-2 2/3", "-2 1/3", "-2", "-1 2/3", "-1 1/3", "-1", "-2/3", "-1/3", "0", "+1/3", "+2/3", "+1", "+1 1/3", "+1 2/3", "+2", "+2 1/3", "+2 2/3", "+3" };
        public static CameraValue GetValue(string value) => CameraValue.Find(Names, value);
    }

    public static class MeteringModeValues
    {
        private static readonly string[] Names = { "Spot", "Evaluative", "Partial", "CenterWeightedAverage" };
        public static CameraValue GetValue(string value) => CameraValue.Find(Names, value);
    }

    /// <summary>
    /// A seekable copy of a live-view stream, read from its current position.
    /// </summary>
    public class WrapStream : MemoryStream
    {
        public WrapStream(Stream source)
        {
            source.CopyTo(this);
            Position = 0;
        }
    }
}
