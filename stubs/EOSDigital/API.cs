// Stand-in for the missing part of the Canon EDSDK wrapper (EOSDigital.API). Declarations only
// until the "Cameras" issue.
using System;
using System.Collections.Generic;
using System.IO;
using EOSDigital.SDK;

namespace EOSDigital.API
{
    public class CanonAPI : IDisposable
    {
        public CanonAPI() => throw new NotImplementedException("Cameras");
        public List<Camera> GetCameraList() => throw new NotImplementedException("Cameras");
        public void Dispose() { }
    }

    public class Camera
    {
        public bool SessionOpen { get; private set; }
        public event DownloadHandler DownloadReady;
        public event LiveViewUpdate LiveViewUpdated;
        public event StateChangeHandler StateChanged;
        public void OpenSession() => throw new NotImplementedException("Cameras");
        public void CloseSession() => throw new NotImplementedException("Cameras");
        public void SetSetting(PropertyID propID, object value, int inParam = 0) => throw new NotImplementedException("Cameras");
        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters) => throw new NotImplementedException("Cameras");
        public void StartLiveView() => throw new NotImplementedException("Cameras");
        public void StopLiveView(bool LVOff = true) => throw new NotImplementedException("Cameras");
        public void TakePhotoShutter() => throw new NotImplementedException("Cameras");
        public void DownloadFile(DownloadInfo Info, string directory) => throw new NotImplementedException("Cameras");
    }

    public class DownloadInfo
    {
        public string FileName { get; set; }
    }

    public class CameraValue
    {
        public int IntValue { get; set; }
    }

    public static class ISOValues { public static CameraValue GetValue(string value) => throw new NotImplementedException("Cameras"); }
    public static class AEModeValues { public static CameraValue GetValue(string value) => throw new NotImplementedException("Cameras"); }
    public static class AvValues { public static CameraValue GetValue(string value) => throw new NotImplementedException("Cameras"); }
    public static class ExpCompValues { public static CameraValue GetValue(string value) => throw new NotImplementedException("Cameras"); }
    public static class MeteringModeValues { public static CameraValue GetValue(string value) => throw new NotImplementedException("Cameras"); }

    public class WrapStream : MemoryStream
    {
        public WrapStream(Stream source) => throw new NotImplementedException("Cameras");
    }
}
