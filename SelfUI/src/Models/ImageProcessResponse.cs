/*
 * A flag, two bitmaps and a message, carried back as one result.
 */
using System.Drawing;

namespace SelfUI.Models
{
    public class ImageProcessResponse
    {
        public bool Success { get; set; }
        public Bitmap Image { get; set; }
        public Bitmap QR { get; set; }
        public string Message { get; set; }
    }
}
