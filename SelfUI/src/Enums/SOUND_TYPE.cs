/*
 * Enumerates sound kinds by name: click, camera, shutter, print and cash.
 */
namespace SelfUI.Enums
{
    public enum SOUND_TYPE
    {
        CLICK,
        CAMERA,
        SHUTTER,
        PRINT,
        CASH,
    }
}
