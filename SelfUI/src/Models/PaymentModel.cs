/*
 * A payment option: its type, with a name, color and image path.
 */
using SelfUI.Enums;

namespace SelfUI.Models
{
    public class PaymentModel
    {
        public PAYMENT_TYPES Type { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string ImagePath { get; set; }
    }
}
