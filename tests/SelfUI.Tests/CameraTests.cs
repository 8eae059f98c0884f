/*
 * Drives the shared Canon and Logitech camera handlers against devices picked through environment
 * variables, with a device name of its own in each test. WithDevice sets the variable for one test
 * and then restores it. The Canon tests connect, then shoot or apply settings, and read the
 * results back from the Camera object, some after disconnecting. The webcam test follows live
 * view, a snapshot and the stop on disconnect.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using EOSDigital.API;
using EOSDigital.SDK;
using Manager.CameraHandlers;
using Xunit;

namespace SelfUI.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Both handlers are single instances shared by every test here, so connections and event
        /// subscriptions carry over unless a test undoes them.
        /// </summary>
        private static readonly CanonCameraHandler Canon = CanonCameraHandler.Instance;
        private static readonly LogitechCameraHandler Webcam = LogitechCameraHandler.Instance;

        /// <summary>
        /// A null name removes the variable, which the not-found test relies on. The finally puts
        /// the old value back even when an assertion throws, and a null old value removes the
        /// variable again.
        /// </summary>
        private static void WithDevice(string variable, string name, Action test)
        {
            string saved = Environment.GetEnvironmentVariable(variable);
            Environment.SetEnvironmentVariable(variable, name);
            try { test(); }
            finally { Environment.SetEnvironmentVariable(variable, saved); }
        }

        /// <summary>
        /// Only the picture-style string varies between callers. The settings test reads these same
        /// fixed values back from the camera.
        /// </summary>
        private static CameraHandlerResult ShippedSettings(string pictureStyle) =>
            Canon.Settings("Manual", "8", "200", "Auto", "0", "Small2Jpeg", pictureStyle);

        [Fact]
        public void Canon_Connect_SavesToHost_PhotoDownloadsAndTurnsPortrait() => WithDevice("SELFUI_CANON_CAMERA", "canon-shoot", () =>
        {
            // A fresh GUID in the directory name keeps downloads of different runs apart, and the
            // finally deletes the directory with its contents.
            string dir = Path.Combine(Path.GetTempPath(), "selfui-canon-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Assert.True(Canon.Connect().Success);
                Camera camera = Canon.MainCamera;
                Assert.True(camera.SessionOpen);
                Assert.Equal((int)SaveTo.Host, camera.GetSetting(PropertyID.SaveTo));

                string path = null;
                var downloaded = new ManualResetEventSlim();
                // The path is stored before Set, so it is ready once Wait returns true. After five
                // seconds with no download, the assertion fails before path is read.
                camera.DownloadReady += (sender, info) =>
                {
                    sender.DownloadFile(info, dir);
                    path = Path.Combine(dir, info.FileName);
                    downloaded.Set();
                };
                Assert.True(Canon.TakePhoto().Success);
                Assert.True(downloaded.Wait(5000));

                using (var shot = new Bitmap(path))
                    Assert.True(shot.Width > shot.Height);
                // The shot arrives wider than tall, and RotateImageIfNeeded is expected to rewrite
                // the same file as a portrait.
                CanonCameraHandler.RotateImageIfNeeded(path);
                using (var rotated = new Bitmap(path))
                    Assert.True(rotated.Height > rotated.Width);

                Assert.True(Canon.Disconnect().Success);
                Assert.False(camera.SessionOpen);
            }
            finally { Directory.Delete(dir, true); }
        });

        [Fact]
        public void Canon_Settings_ShippedValuesReachTheCamera() => WithDevice("SELFUI_CANON_CAMERA", "canon-settings", () =>
        {
            Assert.True(Canon.Connect().Success);
            Assert.True(ShippedSettings("3,0,0,0").Success);
            Camera camera = Canon.MainCamera;
            // The values are read after the session closes, so they must stay readable on the
            // Camera object.
            Canon.Disconnect();

            Assert.Equal(ISOValues.GetValue("200").IntValue, camera.GetSetting(PropertyID.ISO));
            Assert.Equal(AEModeValues.GetValue("Manual").IntValue, camera.GetSetting(PropertyID.AEModeSelect));
            Assert.Equal(AvValues.GetValue("8").IntValue, camera.GetSetting(PropertyID.Av));
            Assert.Equal(ExpCompValues.GetValue("0").IntValue, camera.GetSetting(PropertyID.ExposureCompensation));
            // Metering mode and AF mode are not passed to Settings, yet Evaluative and OneShot are
            // expected after the call.
            Assert.Equal(MeteringModeValues.GetValue("Evaluative").IntValue, camera.GetSetting(PropertyID.MeteringMode));
            Assert.Equal((int)AFMode.OneShot, camera.GetSetting(PropertyID.AFMode));
            Assert.Equal((int)PictureStyle.Standard, camera.GetSetting(PropertyID.PictureStyle));
            var style = (PictureStyleDesc)camera.GetSetting(PropertyID.PictureStyleDesc);
            // For the style 3,0,0,0 this expects sharpness 3, then contrast, saturation and color
            // tone all 0.
            Assert.Equal(new[] { 3, 0, 0, 0 }, new[] { style.Sharpness, style.Contrast, style.Saturation, style.ColorTone });
            Assert.Equal((int)ImageQuality.Small2Jpeg, camera.GetSetting(PropertyID.ImageQuality));
            Assert.Equal((int)WhiteBalance.Auto, camera.GetSetting(PropertyID.WhiteBalance));
        });

        [Fact]
        public void Canon_Settings_MalformedPictureStyle_StopsAtThatStep() => WithDevice("SELFUI_CANON_CAMERA", "canon-malformed", () =>
        {
            Assert.True(Canon.Connect().Success);
            // 3,0 has two fields where the shipped style has four, so Settings fails. The reads
            // below show the step order: AF mode was set before the picture style, and picture
            // style, quality and white balance stay unset.
            Assert.False(ShippedSettings("3,0").Success);
            Camera camera = Canon.MainCamera;
            Canon.Disconnect();

            Assert.Equal((int)AFMode.OneShot, camera.GetSetting(PropertyID.AFMode));
            Assert.Null(camera.GetSetting(PropertyID.PictureStyle));
            Assert.Null(camera.GetSetting(PropertyID.ImageQuality));
            Assert.Null(camera.GetSetting(PropertyID.WhiteBalance));
        });

        [Fact]
        public void Connect_WithNoDevice_ReportsNotFound()
        {
            WithDevice("SELFUI_CANON_CAMERA", null, () => Assert.Equal("Kamera bulunamadı", Canon.Connect().Message));
            WithDevice("SELFUI_WEBCAM", null, () =>
            {
                CameraHandlerResult result = Webcam.Connect();
                Assert.False(result.Success);
                Assert.Equal("Webcam bulunamadı", result.Message);
            });
        }

        [Fact]
        public void Webcam_LiveViewSendsPortraitFrames_SnapshotRaised_DisconnectStops() => WithDevice("SELFUI_WEBCAM", "webcam", () =>
        {
            int frames = 0;
            Size size = Size.Empty;
            var snapshot = new ManualResetEventSlim();
            // Frames arrive while the test polls with SpinUntil, so the count is raised with
            // Interlocked. The size 720 by 1280 means portrait frames.
            Action<Bitmap> onFrame = frame => { size = frame.Size; Interlocked.Increment(ref frames); };
            Action<Bitmap> onSnapshot = frame => snapshot.Set();
            Webcam.OnFrameReceived += onFrame;
            Webcam.OnSnapshot += onSnapshot;
            try
            {
                Assert.True(Webcam.Connect().Success);
                Webcam.StartLiveView();
                Assert.True(SpinWait.SpinUntil(() => frames > 0, 5000));
                Assert.Equal(new Size(720, 1280), size);

                Webcam.TakePhoto();
                // IsSet is checked without waiting, so OnSnapshot must be raised before TakePhoto
                // returns.
                Assert.True(snapshot.IsSet);

                Webcam.Disconnect();
                // After Disconnect, StartLiveView must refuse with the not-connected message and
                // not restart the stream. The count must not move in the next 400 ms.
                int stoppedAt = frames;
                Assert.Equal("Webcam bağlı değil", Webcam.StartLiveView().Message);
                Thread.Sleep(400);
                Assert.Equal(stoppedAt, frames);
            }
            finally
            {
                // The handlers come off the shared instance so they do not fire in later tests.
                Webcam.OnFrameReceived -= onFrame;
                Webcam.OnSnapshot -= onSnapshot;
            }
        });
    }
}
