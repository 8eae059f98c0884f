/*
 * Defines integer-backed enums for camera settings, commands, property data types, device kinds
 * and lens drive steps. Callers pass members as int values; the Canon camera handler picks AFMode
 * members by name through Enum.GetValues and casts them to int for SetSetting.
 */
namespace EOSDigital.SDK
{
    /// <summary>
    /// Unknown is -1, so Enum.GetValues lists it after every non-negative member, because it sorts
    /// members by their unsigned value.
    /// </summary>
    public enum AFMode : int
    {
        OneShot = 0,
        AIServo = 1,
        AIFocus = 2,
        Manual = 3,
        Unknown = -1,
    }

    /// <summary>
    /// Declaration order is not value order, e.g. High is 69 while Normal is 80, so compare members
    /// by value, not by position.
    /// </summary>
    public enum BatteryQuality : int
    {
        Empty = 0,
        Low = 9,
        Half = 49,
        Normal = 80,
        High = 69,
        Quarter = 19,
        AC = -1,
    }

    /// <summary>
    /// The named modes use the distinct bits 1, 2, 4 and 8.
    /// </summary>
    public enum BracketMode : int
    {
        Exposure = 1,
        ISO = 2,
        Whitebalance = 4,
        FlashExposure = 8,
        Unknown = -1,
    }

    public enum CameraCommand : int
    {
        TakePicture = 0,
        ExtendShutDownTimer = 1,
        BulbStart = 2,
        BulbEnd = 3,
        PressShutterButton = 4,
        DoEvfAf = 258,
        DriveLensEvf = 259,
        DoClickWBEvf = 260,
    }

    public enum CameraStatusCommand : int
    {
        UILock = 0,
        UIUnLock = 1,
        EnterDirectTransfer = 2,
        ExitDirectTransfer = 3,
    }

    public enum ColorMatrix : int
    {
        Custom = 0,
        ColorMatrix1 = 1,
        ColorMatrix2 = 2,
        ColorMatrix3 = 3,
        ColorMatrix4 = 4,
        ColorMatrix5 = 5,
        ColorMatrix6 = 6,
        ColorMatrix7 = 7,
    }

    public enum ColorSpace : int
    {
        sRGB = 1,
        AdobeRGB = 2,
        Unknown = -1,
    }

    public enum CompressQuality : int
    {
        Normal = 2,
        Fine = 3,
        Lossless = 4,
        SuperFine = 5,
        Unknown = -1,
    }

    /// <summary>
    /// Values are neither contiguous nor in declaration order; UInt8 is 6 while Int16 is 4, and the
    /// array types start at 30.
    /// </summary>
    public enum DataType : int
    {
        Unknown = 0,
        Bool = 1,
        String = 2,
        Int8 = 3,
        UInt8 = 6,
        Int16 = 4,
        UInt16 = 7,
        Int32 = 8,
        UInt32 = 9,
        Int64 = 10,
        UInt64 = 11,
        Float = 12,
        Double = 13,
        ByteBlock = 14,
        Rational = 20,
        Point = 21,
        Rect = 22,
        Time = 23,
        Bool_Array = 30,
        Int8_Array = 31,
        Int16_Array = 32,
        Int32_Array = 33,
        UInt8_Array = 34,
        UInt16_Array = 35,
        UInt32_Array = 36,
        Rational_Array = 37,
        FocusInfo = 101,
        PictureStyleDesc = 102,
    }

    public enum DeviceSubType : int
    {
        CanonPTPCameras = 1,
        CanonPTP_IPCameras = 2,
    }

    /// <summary>
    /// Each Far value is 32768 plus the step number of the matching Near value, e.g. Far2 is 32768
    /// + 2.
    /// </summary>
    public enum DriveLens : int
    {
        Near1 = 1,
        Near2 = 2,
        Near3 = 3,
        Far1 = 32769,
        Far2 = 32770,
        Far3 = 32771,
    }

    public enum DriveMode : int
    {
        SingleFrame = 0,
        Continuous = 1,
        Video = 2,
        HighSpeedContinuous = 4,
        LowSpeedContinuous = 5,
        SilentSingleFrame = 6,
        SelfTimer10sContinuous = 7,
        SelfTimer10s = 16,
        SelfTimer2s = 17,
    }

    public enum ETTL2Mode : int
    {
        Evaluative = 0,
        Average = 1,
    }
}
