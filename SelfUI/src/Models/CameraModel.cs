using SelfUI.Enums;

namespace SelfUI.Models
{
    /// <summary>
    /// The device's camera and the settings applied through CanonCameraHandler.Settings.
    /// </summary>
    public class CameraModel
    {
        public CAMERA_TYPES Type { get; set; }
        public string AEMode { get; set; }
        public string AvFNumber { get; set; }
        public string IsoMode { get; set; }
        public string WhiteBalanceMode { get; set; }
        public string ExposureCompMode { get; set; }
        public string ImageQualityMode { get; set; }
        public string PictureStyleMode { get; set; }
    }
}
