/*
 * Barcode record whose IsActive integer mirrors the is_active column.
 */
namespace SelfUI.Models
{
    public class BarcodeModel
    {
        public int Id { get; set; }
        public string Barcode { get; set; }
        public int IsActive { get; set; }
    }
}
