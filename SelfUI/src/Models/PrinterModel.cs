/*
 * A printer type with its horizontal and vertical margins.
 */
using SelfUI.Enums;

namespace SelfUI.Models
{
    public class PrinterModel
    {
        public PRINTER_TYPES Type { get; set; }
        public int MarginX { get; set; }
        public int MarginY { get; set; }
    }
}
