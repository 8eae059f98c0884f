/*
 * Light controller kinds, parsed by exact name from a device's light_type column.
 */
namespace SelfUI.Enums
{
    public enum LIGHT_TYPES
    {
        RASPI,
        ARDUINO,
    }
}
