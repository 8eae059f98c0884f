/*
 * Holds only a phone number string, without validation or formatting.
 */
namespace SelfUI.Models
{
    public class GalleryModel
    {
        public string Phone { get; set; }
    }
}
