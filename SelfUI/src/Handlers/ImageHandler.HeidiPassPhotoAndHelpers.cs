/*
 * Builds print-ready images from camera captures and provides the drawing helpers they use. Heidi
 * fills a 1200x1800 canvas: an optional theme frame first, then three brightened photos as 540x540
 * squares stacked down the left half, then up to three stickers. Outside preview mode it also adds
 * a logo, a QR code of the output path and a centred caption. PassPhoto crops the first selected
 * capture to 266x354 and pairs it with a QR code or a link icon. Each helper draws into a new
 * bitmap and returns it, so the caller owns and disposes both the input and the result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Media.Imaging;
using QRCoder;
using SelfUI.Models;
using SelfUI.ViewModel;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace SelfUI.Handlers;

public static partial class ImageHandler
{

    #region Heidi
    /// <summary>
    /// Any exception inside the try is turned into a failed response rather than thrown, so callers
    /// must check Success instead of catching.
    /// </summary>
    [LogAspect]
    public static ImageProcessResponse Heidi(ImageProcessRequest request)
    {
        try
        {
            // The path ends in a file-name prefix, so the fallbacks below become captured_1.jpg,
            // captured_2.jpg and so on, beside the assembly.
            var previewBasePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "Resources",
                "Images",
                "General",
                "captured_"
            );

            // Ham dinamik burst toplama
            var images = new List<CapturedModel>();

            // Selected captures keep their order and come first; the padding continues the
            // numbering after them.
            images.AddRange(request.Captureds
                .Where(x => x.IsSelected));

            // Example: with two selected captures, nextIndex starts at 3 and one fallback,
            // captured_3.jpg, is added. With none selected, captured_1 to captured_3 are added.
            // With four or more, the loop does not run and only the first three are drawn.
            var nextIndex = images.Count + 1;

            while (images.Count < 3)
            {
                var fallbackPath = $"{previewBasePath}{nextIndex}.jpg";

                images.Add(new CapturedModel
                {
                    IsSelected = true,
                    IsPreview = true,
                    Path = fallbackPath
                });

                nextIndex++;
            }

            // Fallbacks are marked selected, so this filter keeps every entry and the list still
            // holds at least three.
            images = images
                .Where(c => c.IsSelected)
                .ToList();

            var imagesBitmap = new List<(Bitmap image, Point point, Size size)>();

            // A missing or unreadable file throws here and ends up as the failed response from the
            // catch block.
            using var firstSource = new Bitmap(images[0].Path);
            using var firstImage = AdjustBrightness(
                firstSource,
                (int)MainViewModel.Instance.Brightness);

            using var secondSource = new Bitmap(images[1].Path);
            using var secondImage = AdjustBrightness(
                secondSource,
                (int)MainViewModel.Instance.Brightness);

            using var thirdSource = new Bitmap(images[2].Path);
            using var thirdImage = AdjustBrightness(
                thirdSource,
                (int)MainViewModel.Instance.Brightness);

            // Copies are stored because the brightened images are disposed at the end of the
            // method. The copies are disposed one by one in the drawing loop. The three slots
            // start at y = 30, 580 and 1130, each 540 tall, which leaves 10-pixel gaps. They span
            // x = 30 to 570.
            imagesBitmap.Add((
                new Bitmap(firstImage),
                new Point(30, 30),
                new Size(540, 540)
            ));

            imagesBitmap.Add((
                new Bitmap(secondImage),
                new Point(30, 580),
                new Size(540, 540)
            ));

            imagesBitmap.Add((
                new Bitmap(thirdImage),
                new Point(30, 1130),
                new Size(540, 540)
            ));


            var logoBitmaps = new List<(Bitmap image, Point point, Size size)>();

            // Preview images carry only the photos and stickers, with no logo, QR code or caption.
            if (!request.IsPreview)
            {
                logoBitmaps = new List<(Bitmap image, Point point, Size size)>
                {
                    (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                }; 
            }


            var qrBitmaps = new List<(Bitmap image, Point point, Size size)>();

            if (!request.IsPreview)
            {
                // At x = 460 and 110 wide, the printed code ends at x = 570, level with the right
                // edge of the photos. The logo sits at the left edge of the same row.
                qrBitmaps = new List<(Bitmap image, Point point, Size size)>
                {
                    (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                };
            }



            // Font collections
            using var privateFonts = new PrivateFontCollection();
            privateFonts.AddFontFile(
                Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources",
                    "Fonts",
                    "Ubuntu-Regular.ttf"
                    )
                );

            // Families[0] exists only because the font file was just added. A missing file fails
            // at AddFontFile and goes to the catch block.
            using var captionFont = new Font(privateFonts.Families[0], 28);


            var texts = new List<(string text, PointF point, Font font, Brush brush)>();

            // The palette's Foreground is an HTML colour string. When the palette is missing or
            // its Foreground is empty, the caption falls back to the shared black brush.
            var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
            if (!request.IsPreview)
            {
                // (300, 1730) is the centre of the caption, not its top-left corner. The text loop
                // shifts it by half the measured size. 300 is the middle of the 30 to 570 photo
                // column.
                texts = new List<(string text, PointF point, Font font, Brush brush)>
                {
                    (request.Text, new PointF(300, 1730), captionFont, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                };
            }

            var stickers = new List<(Bitmap image, Point point, Size size)>();
            var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
            // Only the first three selected stickers are placed, one per photo slot, each 190x190
            // and offset so it overlaps that photo's edge. Any further selected stickers are
            // ignored.
            for (var i = 0; i < selectedStickers.Count; i++)
            {
                if (i == 0) stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                if (i == 1) stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                if (i == 2) stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
            }
            
            // Base image load
            var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
            // Without a theme print, the canvas stays transparent behind the photos.
            using var printImg = new Bitmap(1200, 1800);
            using var graphics = Graphics.FromImage(printImg);
            
            if (!string.IsNullOrEmpty(theme?.Print))
            {
                using var frame = new Bitmap(theme.Print);
                graphics.DrawImage(frame, 0, 0, 1200, 1800);
            }

            // Each photo is scaled to 540 wide and then centre-cropped to 540x540. Example: a
            // 1080x1920 portrait becomes 540x960, and the crop starts at y = (960-540)/2 = 210,
            // which keeps the middle band.
            foreach (var tuple in imagesBitmap)
            {
                using Bitmap scaledImage = ScaleByWidth(tuple.image, tuple.size.Width); // İlk olarak width-a görə scale et
                using Bitmap croppedImage = CropCenter(scaledImage, tuple.size.Width, tuple.size.Height); // Sonra crop et

                croppedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);

                graphics.DrawImage(croppedImage, new Rectangle(tuple.point, tuple.size));

                // Şəklin kənarına border əlavə et
                using var pen = new Pen(Color.Black, 2);
                graphics.DrawRectangle(pen, new Rectangle(tuple.point, tuple.size));
                // Releases the copy made when the slot was added. scaledImage and croppedImage are
                // released by their using declarations.
                tuple.image.Dispose();
            }


            // Drawing order sets layering. Photos go first, then logo, QR code and stickers, and
            // the caption is drawn last, on top of everything.
            foreach (var tuple in logoBitmaps)
            {
                using var img = new Bitmap(tuple.image);
                graphics.DrawImage(img, new Rectangle(tuple.point, tuple.size));
                tuple.image.Dispose(); // logo için
            }

            foreach (var tuple in qrBitmaps)
            {
                using var img = new Bitmap(tuple.image);
                graphics.DrawImage(img, new Rectangle(tuple.point, tuple.size));
                tuple.image.Dispose(); // QR için
            }

            foreach (var tuple in stickers)
            {
                using var img = new Bitmap(tuple.image);
                graphics.DrawImage(img, new Rectangle(tuple.point, tuple.size));
                tuple.image.Dispose(); // sticker için
            }

            foreach (var tuple in texts)
            {
                // Example: a caption measuring 200x40 at centre (300, 1730) is drawn from (200,
                // 1710).
                var stringSize = graphics.MeasureString(tuple.text, tuple.font);

                var startingPoint = new PointF(
                    tuple.point.X - (stringSize.Width / 2),
                    tuple.point.Y - (stringSize.Height / 2)
                );

                graphics.DrawString(tuple.text, tuple.font, tuple.brush, startingPoint);
                // Brushes.Black is a shared system brush and must not be disposed. Only the
                // SolidBrush created from the palette colour is released here.
                if (tuple.brush != Brushes.Black) tuple.brush.Dispose();
            }

            imagesBitmap.Clear();
            logoBitmaps.Clear();
            qrBitmaps.Clear();
            stickers.Clear();
            images.Clear();

            // printImg is disposed when the method returns, so a clone is handed out. The returned
            // QR code is generated fresh at 130x130, separate from the 110x110 one printed on the
            // image, and is null in preview.
            return new ImageProcessResponse
            {
                Success = true,
                Image = (Bitmap)printImg.Clone(),
                QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                Message = "Image processed successfully"
            };
        }
        catch (Exception ex)
        {
            // QR is left unset here, so a failure returns neither an image nor a code.
            return new ImageProcessResponse
            {
                Success = false,
                Image = null,
                Message = "An error occurred: " + ex.Message
            };
        }
    }
    #endregion

    #region Passport
    /// <summary>
    /// There is no try/catch here, so a failed image load or QR generation reaches the caller as an
    /// exception instead of a failed response.
    /// </summary>
    [LogAspect]
    public static async Task<ImageProcessResponse> PassPhoto(ImageProcessRequest request, string decupeCode, string countryCode, string deviceName)
    {
        // The first selected capture is used. With no selection, Path is null and the Bitmap
        // constructor throws.
        using var image = new Bitmap(request.Captureds.FirstOrDefault(f => f.IsSelected)?.Path);

        var filePath = request.OutputPath;

        // With a code present, every "Apk" in the output path is replaced: by "Work" when
        // countryCode is "su", otherwise by "Inst".
        if (!string.IsNullOrEmpty(decupeCode))
        {
            filePath = filePath?.Replace("Apk", countryCode == "su" ? "Work" : "Inst");
        }

        // With a code, the link carries the code and the URL-encoded device name. Without one, it
        // targets the gallery phone and carries the file path as it stands.
        var qrCodeText = !string.IsNullOrEmpty(decupeCode) ?
            $"https://api.whatsapp.com/send/?phone=994000000000&text=Dekupe+kodu%3A+{decupeCode}+Cihaz+ad%C4%B1%3A+{HttpUtility.UrlEncode(deviceName)}&type=phone_number&app_absent=0" :
            $"https://wa.me/+994{request.GalleryModel?.Phone}?text=Sehmerdaram+can+qadan+menim+uchun+.+Shekil+link+-%3E+{filePath}";

        var qrCodeImage = GenerateQRCode(qrCodeText, 115, 115);

        // The crop is taken without scaling, so the result keeps source resolution. Example: a
        // 1080x1920 capture is cut from x = 407, y = 783.
        var newImage = CropCenter(image, 266, 354); // 266 354
        // Without a code, the generated QR bitmap is released because the response carries the
        // link icon instead.
        if (decupeCode is null or "") qrCodeImage.Dispose();

        return new ImageProcessResponse
        {
            Success = true,
            Image = newImage,
            QR = decupeCode is null or "" ? QRCodeHandler.ReturnURLIcon() : qrCodeImage,
            Message = "Image processed successfully"
        };
    }
    #endregion

    #region GenerateWhatsAppQR
    /// <summary>
    /// Only the message is URL-encoded; phone is inserted as given after the plus sign. The code is
    /// drawn at 20 pixels per module, dark on a light cream background, with its quiet zone. Its
    /// corners are rounded at that size, it is shrunk to 200x200, and it is returned as a frozen
    /// WPF image.
    /// </summary>
    [LogAspect]
    public static BitmapImage GenerateWhatsAppQR(string phone, string message)
    {
        var encodedMessage = HttpUtility.UrlEncode(message);

        var whatsAppLink = $"https://wa.me/+{phone}?text={encodedMessage}";

        using var qrGenerator = new QRCodeGenerator();
        using var qrData = qrGenerator.CreateQrCode(whatsAppLink, QRCodeGenerator.ECCLevel.Q);
        using var qrCode = new QRCode(qrData);

        using var qrBitmap = qrCode.GetGraphic(
            20,
            Color.Black,
            ColorTranslator.FromHtml("#FFF9D9"),
            true);

        using var rounded = MakeCornersRounded(qrBitmap, 100);

        using var resized = ResizeImage(rounded, 200, 200);

        return ConvertBitmapToBitmapImage(resized);
    }
    #endregion

    #region CropCenter
    /// <summary>
    /// x and y use integer division, so an odd size difference drops the extra pixel on the right
    /// or bottom. When the requested size is larger than the source, the offsets go negative and
    /// the uncovered area stays transparent.
    /// </summary>
    [LogAspect]
    private static Bitmap CropCenter(Bitmap bmp, int width, int height)
    {
        var x = (bmp.Width - width) / 2;
        var y = (bmp.Height - height) / 2;

        using var newBitmap = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(newBitmap))
        {
            g.DrawImage(bmp,
                new Rectangle(0, 0, width, height), // Destination region
                x, y, width, height, // Source region
                GraphicsUnit.Pixel);
        }

        // newBitmap is disposed by its using declaration, so a clone is returned and the caller
        // owns it.
        return (Bitmap)newBitmap.Clone();
    }
    #endregion

    #region ScaleByHeight
    /// <summary>
    /// Keeps the aspect ratio, and the width is truncated. Example: 1920x1080 scaled to height 540
    /// gives (int)(1920 * 0.5) = 960 wide.
    /// </summary>
    [LogAspect]
    private static Bitmap ScaleByHeight(Bitmap bmp, int height)
    {
        var width = (int)(bmp.Width * ((float)height / bmp.Height));

        using var newImage = new Bitmap(width, height);
        using (var graphics = Graphics.FromImage(newImage))
        {
            graphics.DrawImage(bmp, new Rectangle(0, 0, width, height));
        }

        return (Bitmap)newImage.Clone();
    }
    #endregion

    #region ScaleByWidth
    /// <summary>
    /// Mirror of ScaleByHeight. Example: 1080x1920 scaled to width 540 gives height 960. A result
    /// of 0 in either dimension makes the Bitmap constructor throw.
    /// </summary>
    [LogAspect]
    private static Bitmap ScaleByWidth(Bitmap bmp, int width)
    {
        var height = (int)(bmp.Height * ((float)width / bmp.Width));

        using var newImage = new Bitmap(width, height);
        using (var graphics = Graphics.FromImage(newImage))
        {
            graphics.DrawImage(bmp, new Rectangle(0, 0, width, height));
        }

        return (Bitmap)newImage.Clone();
    }
    #endregion

    #region SetDimentation
    /// <summary>
    /// Landscape images are turned 90 degrees clockwise into portrait. Square and portrait images
    /// are only cloned.
    /// </summary>
    [LogAspect]
    private static Bitmap SetDimentation(string path)
    {
        using var bitmap = new Bitmap(path);
        if (bitmap.Width > bitmap.Height)
            bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

        return (Bitmap)bitmap.Clone();
    }
    #endregion

    #region MakeSepia
    /// <summary>
    /// GDI+ multiplies row vectors by this matrix, so output red = 0.393R + 0.769G + 0.189B, and
    /// likewise per column. Alpha passes through unchanged, and sums above 255 are clamped.
    /// </summary>
    [LogAspect]
    public static Bitmap MakeSepia(Bitmap original)
    {
        using var sepiaBitmap = new Bitmap(original.Width, original.Height);
        using (Graphics g = Graphics.FromImage(sepiaBitmap))
        {
            ColorMatrix sepiaMatrix = new ColorMatrix(new[]
            {
                new float[] { 0.393f, 0.349f, 0.272f, 0, 0 },
                new float[] { 0.769f, 0.686f, 0.534f, 0, 0 },
                new float[] { 0.189f, 0.168f, 0.131f, 0, 0 },
                new float[] { 0, 0, 0, 1, 0 },
                new float[] { 0, 0, 0, 0, 1 }
            });

            using ImageAttributes attributes = new ImageAttributes();
            attributes.SetColorMatrix(sepiaMatrix);
            g.DrawImage(original, new Rectangle(0, 0, original.Width, original.Height),
                0, 0, original.Width, original.Height, GraphicsUnit.Pixel, attributes);
        }

        return (Bitmap)sepiaBitmap.Clone();
    }
    #endregion

    #region MakeGrayScale
    /// <summary>
    /// The copy gives the filter a 32-bit source. The weights 0.3, 0.59 and 0.11 add up to 1, so
    /// pure white stays white. The filter's result is a new image, cloned before it is disposed.
    /// </summary>
    [LogAspect]
    public static Bitmap MakeGrayScale(Bitmap original)
    {
        using var resultImage = new Bitmap(original);
        var filter = new AForge.Imaging.Filters.Grayscale(0.3, 0.59, 0.11);

        using var result = filter.Apply(resultImage);

        return (Bitmap)result.Clone();
    }
    #endregion

    #region ConvertBitmapToBase64
    /// <summary>
    /// Encodes the bitmap as PNG, whatever format it was loaded from.
    /// </summary>
    [LogAspect]
    private static string ConvertBitmapToBase64(Bitmap bitmap)
    {
        using var ms = new MemoryStream();

        bitmap.Save(ms, ImageFormat.Png);
        byte[] byteImage = ms.ToArray();

        return Convert.ToBase64String(byteImage);
    }
    #endregion

    #region AdjustBrightness
    [LogAspect]
    private static Bitmap AdjustBrightness(Bitmap image, int brightness)
    {
        // The amount is added to each colour channel and clamped to 0-255; alpha is kept. 0
        // leaves every pixel as it is.
        var result = new Bitmap(image);
        if (brightness == 0)
            return result;

        // Locking as 32bpp ARGB means every pixel is exactly four bytes, which the alpha test
        // below relies on.
        var data = result.LockBits(new Rectangle(0, 0, result.Width, result.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
        try
        {
            var bytes = new byte[data.Stride * data.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            // Each pixel is stored as B, G, R, A.
            for (var i = 0; i < bytes.Length; i++)
            {
                // Every fourth byte is alpha and is skipped. Example: with brightness 20, a
                // channel of 250 becomes 255. With -30, a channel of 10 becomes 0.
                if (i % 4 != 3)
                    bytes[i] = (byte)Math.Max(0, Math.Min(255, bytes[i] + brightness));
            }
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
        }
        finally
        {
            result.UnlockBits(data);
        }

        return result;
    }
    #endregion

    #region GenerateQRCode
    /// <summary>
    /// Error correction is level Q. The code is drawn at 20 pixels per module and then resized
    /// bicubically to the requested size, which may not be a whole multiple of the module grid.
    /// </summary>
    [LogAspect]
    private static Bitmap GenerateQRCode(string text, int width, int height)
    {
        using var qrGenerator = new QRCodeGenerator();
        // Postcard builds its code in preview too, where there is no output path yet, so a null
        // text gives the code of an empty text.
        using var qrData = qrGenerator.CreateQrCode(text ?? string.Empty, QRCodeGenerator.ECCLevel.Q);
        using var qrCode = new QRCode(qrData);
        using var qrBitmap = qrCode.GetGraphic(20);

        return ResizeImage(qrBitmap, width, height);
    }
    #endregion

    #region MakeCornersRounded
    /// <summary>
    /// The four arcs run clockwise from the top-left corner, each of diameter 2 * radius, and
    /// CloseFigure joins them with straight edges. The TextureBrush tiles from the origin, so image
    /// pixels stay in their own positions.
    /// </summary>
    [LogAspect]
    private static Bitmap MakeCornersRounded(Bitmap image, int radius)
    {
        // Outside the rounded corners the result stays transparent.
        var diameter = radius * 2;
        var result = new Bitmap(image.Width, image.Height);
        using (var g = Graphics.FromImage(result))
        using (var path = new GraphicsPath())
        using (var brush = new TextureBrush(image))
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            path.AddArc(0, 0, diameter, diameter, 180, 90);
            path.AddArc(image.Width - diameter, 0, diameter, diameter, 270, 90);
            path.AddArc(image.Width - diameter, image.Height - diameter, diameter, diameter, 0, 90);
            path.AddArc(0, image.Height - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            g.FillPath(brush, path);
        }

        return result;
    }
    #endregion

    #region ResizeImage
    /// <summary>
    /// The aspect ratio is not preserved. The result is a new bitmap that the caller disposes, and
    /// the input is left untouched.
    /// </summary>
    [LogAspect]
    private static Bitmap ResizeImage(Bitmap image, int width, int height)
    {
        var result = new Bitmap(width, height);
        using (var g = Graphics.FromImage(result))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(image, new Rectangle(0, 0, width, height));
        }

        return result;
    }
    #endregion

    #region ConvertBitmapToBitmapImage
    [LogAspect]
    private static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
    {
        using var memory = new MemoryStream();
        bitmap.Save(memory, ImageFormat.Png);
        // Rewinds after saving so the decoder reads the PNG from its first byte.
        memory.Position = 0;

        // OnLoad reads the stream now, so it can be disposed; Freeze makes the image usable
        // from any thread.
        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = memory;
        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
        bitmapImage.EndInit();
        bitmapImage.Freeze();

        return bitmapImage;
    }
    #endregion

    #region ConvertToBase64
    /// <summary>
    /// A missing file makes ReadAllBytes throw.
    /// </summary>
    [LogAspect]
    private static string ConvertToBase64(string imagePath)
    {
        // The file's own bytes are sent, in whatever format it is stored.
        return Convert.ToBase64String(File.ReadAllBytes(imagePath));
    }
    #endregion

    #region Base64ToImage
    /// <summary>
    /// Input that is not valid base64 makes FromBase64String throw a FormatException before any
    /// image is decoded.
    /// </summary>
    [LogAspect]
    private static Image Base64ToImage(string base64)
    {
        using var memory = new MemoryStream(Convert.FromBase64String(base64));
        using var image = Image.FromStream(memory);

        // The copy no longer needs the stream, which is disposed on return.
        return new Bitmap(image);
    }
    #endregion
}
