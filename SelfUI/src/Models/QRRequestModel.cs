/*
 * An image as a Base64 string, paired with a file name.
 */
namespace SelfUI.Models
{
    public class QRRequestModel
    {
        public string Base64Image { get; set; }
        public string FileName { get; set; }
    }
}
