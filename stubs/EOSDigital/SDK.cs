// Stand-in for the missing part of the Canon EDSDK wrapper (EOSDigital.SDK): the enums and the
// picture-style struct. Declarations only until the "Cameras" issue.
namespace EOSDigital.SDK
{
    public enum PropertyID : int { SaveTo, ImageQuality, WhiteBalance, PictureStyle, PictureStyleDesc, ISO, MeteringMode, AFMode, Av, ExposureCompensation, AEModeSelect }
    public enum StateEventID : int { All, Shutdown }
    public enum PropertyEventID : int { All }
    public enum ObjectEventID : int { All }
    public enum ErrorCode : int { OK }
    public enum SaveTo : int { Camera = 1, Host = 2, Both = 3 }
    public enum PictureStyle : int { Standard }
    public enum ImageQuality : int { Small2Jpeg }
    public enum WhiteBalance : int { Auto }

    public struct PictureStyleDesc
    {
        public int Contrast;
        public int Sharpness;
        public int Saturation;
        public int ColorTone;
    }
}
