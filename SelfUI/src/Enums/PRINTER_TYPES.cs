/*
 * Printer kinds, parsed by exact name from a device's printer_type column.
 */
namespace SelfUI.Enums
{
    public enum PRINTER_TYPES
    {
        DNP,
        KODAK,
    }
}
