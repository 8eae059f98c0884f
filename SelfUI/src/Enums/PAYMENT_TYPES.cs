/*
 * Payment methods a menu offers, parsed by exact name from each payments row.
 */
namespace SelfUI.Enums
{
    public enum PAYMENT_TYPES
    {
        CASH,
        POS,
        VPOS,
        QR,
        BARCODE,
        FLASK,
        IRAQ,
    }
}
