/*
 * Camera kinds, parsed by exact member name from a device's camera_type column.
 */
namespace SelfUI.Enums
{
    public enum CAMERA_TYPES
    {
        CANON,
        LOGITECH,
    }
}
