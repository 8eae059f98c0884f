/*
 * Wraps the Canon EOS SDK camera as one shared instance. Connect creates the SDK handle, opens a
 * session on the first camera found and makes it save shots to the computer; Settings, live view
 * and TakePhoto then act on that MainCamera, and Disconnect closes the session and releases the
 * handle. Each call reports through a CameraHandlerResult instead of throwing. RotateImageIfNeeded
 * is a separate static helper that turns a saved landscape file to portrait.
 */
using SelfUI.Handlers;
using System;
using System.Drawing;
using System.IO;

namespace Manager.CameraHandlers
{
    public class CanonCameraHandler
    {
        public static CanonCameraHandler Instance => _instance.Value;

        /// <summary>
        /// The Lazy is created thread-safe, so only one handler is built, on the first read of
        /// Instance.
        /// </summary>
        private static readonly Lazy<CanonCameraHandler> _instance = new Lazy<CanonCameraHandler>(() => new CanonCameraHandler(),true);
        /// <summary>
        /// Both are null until Connect succeeds; Connect replaces them, and Disconnect closes and
        /// disposes without clearing them.
        /// </summary>
        public EOSDigital.API.CanonAPI APIHandler { get; set; }
        public EOSDigital.API.Camera MainCamera { get; set; }

        private CanonCameraHandler() { }

        /// <summary>
        /// A failure (an unknown value name, a null MainCamera or a malformed PictureStyleMode)
        /// stops at that step, so later settings are not applied, and is returned as a failed
        /// result.
        /// </summary>
        [LogAspect]
        public CameraHandlerResult Settings(string AEMode, string AvFNumber, string IsoMode, string WhiteBalanceMode, string ExposureCompMode, string ImageQualityMode, string PictureStyleMode)
        {
            try
            {
                // Each name string is looked up in its value table to get the int the camera is
                // sent; ISO, AE mode, aperture and exposure compensation are written in this
                // order, and metering is set to Evaluative whatever is passed.
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ISO, EOSDigital.API.ISOValues.GetValue(IsoMode).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.AEModeSelect, EOSDigital.API.AEModeValues.GetValue(AEMode).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.Av, EOSDigital.API.AvValues.GetValue(AvFNumber).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ExposureCompensation, EOSDigital.API.ExpCompValues.GetValue(ExposureCompMode).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.MeteringMode, EOSDigital.API.MeteringModeValues.GetValue("Evaluative").IntValue);

                // The name always matches here, so this sets AFMode.OneShot, value 0.
                foreach (EOSDigital.SDK.AFMode mode in Enum.GetValues(typeof(EOSDigital.SDK.AFMode)))
                {
                    if (mode.ToString() == "OneShot")
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.AFMode, (int)mode);
                        break;
                    }
                }

                // PictureStyleMode holds four comma-separated integers in the order sharpness,
                // contrast, saturation, color tone, e.g. '4,0,-1,0' gives Sharpness 4 and
                // Saturation -1; a shorter string throws after ISO through AF mode have already
                // been written.
                EOSDigital.SDK.PictureStyleDesc pictureStyle = new EOSDigital.SDK.PictureStyleDesc
                {
                    Sharpness = Convert.ToInt32(PictureStyleMode.Split(',')[0]),
                    Contrast = Convert.ToInt32(PictureStyleMode.Split(',')[1]),
                    Saturation = Convert.ToInt32(PictureStyleMode.Split(',')[2]),
                    ColorTone = Convert.ToInt32(PictureStyleMode.Split(',')[3]),
                };

                // The Standard style is selected before the description built above is written.
                foreach (EOSDigital.SDK.PictureStyle mode in Enum.GetValues(typeof(EOSDigital.SDK.PictureStyle)))
                {
                    if (mode.ToString() == "Standard")
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.PictureStyle, (int)mode);
                        break;
                    }
                }

                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.PictureStyleDesc, pictureStyle);

                // Image quality is fixed by name to Small2Jpeg, found the same way as the AF mode.
                foreach (EOSDigital.SDK.ImageQuality mode in Enum.GetValues(typeof(EOSDigital.SDK.ImageQuality)))
                {
                    if (mode.ToString() == "Small2Jpeg")
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ImageQuality, (int)mode);
                        break;
                    }
                }

                // WhiteBalanceMode must equal a WhiteBalance member name exactly, case included;
                // if none matches, white balance is left as it was and the call still succeeds.
                foreach (EOSDigital.SDK.WhiteBalance mode in Enum.GetValues(typeof(EOSDigital.SDK.WhiteBalance)))
                {
                    if (mode.ToString() == WhiteBalanceMode)
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.WhiteBalance, (int)mode);
                        break;
                    }
                }
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = $"Kamera ayarları uygulanamadı: {ex.Message}" };
            }
        }

        [LogAspect]
        public CameraHandlerResult Connect()
        {
            try
            {
                // On a reconnect the earlier SDK handle is released first.
                APIHandler?.Dispose();
                APIHandler = new EOSDigital.API.CanonAPI();
                // Only the first camera in the list is used.
                var cameraList = APIHandler.GetCameraList();

                if (cameraList.Count > 0)
                {
                    // A session left open on the previous camera is closed before MainCamera is
                    // replaced.
                    if (MainCamera?.SessionOpen ?? false)
                        MainCamera.CloseSession();

                    MainCamera = cameraList[0];
                    MainCamera.OpenSession();
                    // Shots are saved to the host rather than the card, and the host capacity is
                    // set right after.
                    MainCamera.SetSetting(EOSDigital.SDK.PropertyID.SaveTo, (int)EOSDigital.SDK.SaveTo.Host);
                    MainCamera.SetCapacity(4096, int.MaxValue);

                    return new CameraHandlerResult { Success = true, Message = "" };
                }

                return new CameraHandlerResult { Success = false, Message = "Kamera bulunamadı" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        [LogAspect]
        public CameraHandlerResult Disconnect()
        {
            try
            {
                if (MainCamera != null && MainCamera.SessionOpen)
                    MainCamera.CloseSession();
                // If Connect never ran, APIHandler is null and this throws, which is returned as a
                // failed result.
                APIHandler.Dispose();

                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = $"Kameraya bağlantısı sonlandırılırken hata ile karşılaşıldı: {ex.Message}" };
            }
        }

        [LogAspect]
        public CameraHandlerResult StartLiveView()
        {
            try
            {
                // Without a camera this does nothing and still reports success; StopLiveView and
                // TakePhoto behave the same way.
                if (MainCamera != null)
                    MainCamera.StartLiveView();
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch(Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message};
            }
        }

        [LogAspect]
        public CameraHandlerResult StopLiveView()
        {
            try
            {
                if (MainCamera != null)
                    MainCamera.StopLiveView(true);
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        [LogAspect]
        public CameraHandlerResult TakePhoto()
        {
            try
            {
                if (MainCamera != null)
                    MainCamera.TakePhotoShutter();

                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Turns landscape files a quarter turn clockwise so every saved photo is portrait, e.g.
        /// 6000x4000 becomes 4000x6000. Portrait and square files are written back unchanged. The
        /// file is read from memory, so it is not held open while it is saved over.
        /// </summary>
        public static void RotateImageIfNeeded(string filePath)
        {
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

    /// <summary>
    /// Success with an empty Message marks a call that worked; the Canon handler never sets Data,
    /// while the webcam handler sets it to null explicitly.
    /// </summary>
    public class CameraHandlerResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }
    }
}
