// Stand-in for the missing part of the Canon EDSDK wrapper (EOSDigital.SDK): the property ids, the
// event ids, the value enums and the picture-style struct. The numbers are this stand-in's own.
namespace EOSDigital.SDK
{
    public enum PropertyID : int { SaveTo, ImageQuality, WhiteBalance, PictureStyle, PictureStyleDesc, ISO, MeteringMode, AFMode, Av, ExposureCompensation, AEModeSelect }
    public enum StateEventID : int { All, Shutdown }
    public enum PropertyEventID : int { All }
    public enum ObjectEventID : int { All }
    public enum ErrorCode : int { OK }
    public enum SaveTo : int { Camera = 1, Host = 2, Both = 3 }
    public enum PictureStyle : int { Standard, Portrait, Landscape, Neutral, Faithful, Monochrome, Auto }
    public enum ImageQuality : int { LargeJpeg, MiddleJpeg, Small1Jpeg, Small2Jpeg, Small3Jpeg, RAW, RAWAndLargeJpeg }
    public enum WhiteBalance : int { Auto, Daylight, Cloudy, Tungsten, Fluorescent, Flash, Shade, ColorTemperature }

    public struct PictureStyleDesc
    {
        public int Contrast;
        public int Sharpness;
        public int Saturation;
        public int ColorTone;
    }
}
