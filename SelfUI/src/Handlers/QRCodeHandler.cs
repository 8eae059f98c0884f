using System.Drawing;
using System.IO;
using System.Reflection;

namespace SelfUI.Handlers
{
    public static class QRCodeHandler
    {
        /// <summary>
        /// Returns the icon shown instead of a QR code, read from the image shipped beside the
        /// program. The caller owns the bitmap.
        /// </summary>
        [LogAspect]
        public static Bitmap ReturnURLIcon()
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "url_icon.png");
            // Copied, so the file is not held open for the bitmap's life.
            using (var icon = new Bitmap(path))
                return new Bitmap(icon);
        }
    }
}
