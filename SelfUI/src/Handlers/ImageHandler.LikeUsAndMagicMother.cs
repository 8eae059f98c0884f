/*
 * Composes a 1200 by 1800 pixel sheet from three captured photos, laid out as a column in the left
 * 600 pixels over the selected theme's print, with up to three stickers and, outside preview, a
 * logo, a QR code and a caption. LikeUs and MagicMother run the same steps, and BurgerKing
 * forwards to LikeUs: pad the selected captures to three, load each through AdjustBrightness,
 * queue bitmaps with target rectangles, then draw them in a fixed order so later layers cover
 * earlier ones. Both read brightness and logo from the shared MainViewModel.Instance, and any
 * exception becomes a failed response instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Draw order is print, photos, logo, QR, stickers, caption, so stickers sit over the photo
        /// edges. The returned Image is a clone owned by the caller, and QR, outside preview, is a
        /// second 130 by 130 code for the same OutputPath, separate from the 110 by 110 one printed
        /// on the sheet.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse LikeUs(ImageProcessRequest request)
        {
            try
            {
                // Prefix of the fallback files; a number and ".jpg" are appended, so number 2
                // gives captured_2.jpg under Resources/Images/General next to the executing
                // assembly.
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Images", "General", "captured_");

                // Ensure three images always used
                var captureds = new List<CapturedModel>();
                // Selected captures keep their order from request.Captureds; if more than three
                // are selected, only the first three are drawn below.
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));
                // Fallback numbering continues after the real captures: with one selected photo
                // the loop adds captured_2.jpg and captured_3.jpg, with none it adds captured_1 to
                // captured_3, and with three or more it adds nothing.
                var nextNumber = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    var newPath = $"{path}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = newPath
                    });
                    nextNumber++;
                }

                // Fallback entries are created with IsSelected true, so this filter keeps them and
                // the list still holds at least three items for the indexing below.
                captureds = captureds.Where(c => c.IsSelected).ToList();

                // Placeholder images
                var resultPlaceholer = new List<(Bitmap, Point, Size)>();
                // Each file is loaded, passed through AdjustBrightness with the view model's
                // brightness cast to int, then copied with new Bitmap so the copy outlives this
                // using block, which disposes both the source and the adjusted image. A missing or
                // unreadable file throws here and ends in the catch.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var original1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var original2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var original3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    // Three 540 pixel square slots at x 30, stacked at y 30, 580 and 1130 with 10
                    // pixel gaps; the last ends at y 1670, above the logo and QR strip.
                    resultPlaceholer.Add((new Bitmap(original1), new Point(30, 30), new Size(540, 540)));
                    resultPlaceholer.Add((new Bitmap(original2), new Point(30, 580), new Size(540, 540)));
                    resultPlaceholer.Add((new Bitmap(original3), new Point(30, 1130), new Size(540, 540)));
                }

                // Logo
                var resultsLogo = new List<(Bitmap, Point, Size)>();
                // In preview the logo, QR and caption lists stay empty, so only the print, photos
                // and stickers are drawn.
                if (!request.IsPreview)
                {
                    resultsLogo = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };
                }

                // Placed at x 460 so its right edge, 570, lines up with the photos' right edge,
                // opposite the logo at x 30.
                var resultsQr = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                {
                    resultsQr = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };
                }

                // The font file is read on every call; Families[0] is its first family, and the
                // collection and font are disposed when the method returns, after all drawing is
                // done.
                using var privateFonts = new PrivateFontCollection();
                // Load custom font from file
                privateFonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using var captionFont = new Font(privateFonts.Families[0], 28);

                var captions = new List<(string, PointF, Font, Brush)>();
                // With no selected palette or an empty Foreground the caption falls back to black;
                // otherwise Foreground is parsed by ColorTranslator.FromHtml, for example
                // "#FF0000" for red, and a value it cannot parse throws into the catch.
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    // The caption is anchored at (300, 1730), the horizontal middle of the left
                    // 600 pixels, and is centred on that point when drawn.
                    captions = new List<(string, PointF, Font, Brush)>
                    {
                        (request.Text, new PointF(300, 1730), captionFont,
                            string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                    };
                }

                // Stickers
                var resultsStickers = new List<(Bitmap, Point, Size)>();
                // Only the first three selected stickers have positions; further ones pass through
                // the loop without being added.
                var stickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();

                for (var i = 0; i < stickers.Count; i++)
                {
                    // Each sticker is 190 pixels square and straddles a photo edge: the first at
                    // (15, 365) crosses the left edge of the first photo's lower part, the second
                    // at (395, 915) the right edge of the second photo, the third at (15, 1465)
                    // the left edge of the third.
                    if (i == 0) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                // The first selected theme supplies the background; when there is none, or its
                // Print is empty, the new 32 bit ARGB bitmap stays transparent under the photos.
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                // Prepare final image
                using (var result = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(result))
                    {
                        if (!string.IsNullOrEmpty(theme?.Print)){
                            using (var printImage = new Bitmap(theme.Print)){
                                // The print is stretched to the full 1200 by 1800 whatever its own
                                // aspect ratio.
                                g.DrawImage(printImage, 0, 0, 1200, 1800);
                            }
                        }


                        // Draw placeholders
                        foreach (var (bitmap, point, size) in resultPlaceholer)
                        {
                            // The photo is scaled to the slot width, CropCenter then trims it to
                            // the slot height, and a 2 pixel black border is drawn over the slot
                            // afterwards.
                            using var resizedBitmap = ScaleByWidth(bitmap, size.Width);
                            using (var croppedBitmap = CropCenter(resizedBitmap, size.Width, size.Height))
                            {
                                croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedBitmap, new Rectangle(point, size));
                                using (var pen = new Pen(Color.Black, 2))
                                {
                                    g.DrawRectangle(pen, new Rectangle(point, size));
                                }
                            }

                            // The copy made when queuing is disposed as soon as it is drawn; the
                            // logo, QR and sticker loops below follow the same rule.
                            bitmap.Dispose();
                        }

                        // Draw logo
                        foreach (var (bitmap, point, size) in resultsLogo)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw QR
                        foreach (var (bitmap, point, size) in resultsQr)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw stickers
                        foreach (var (bitmap, point, size) in resultsStickers)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw texts
                        foreach (var (text, point, font, brush) in captions)
                        {
                            var textSize = g.MeasureString(text, font);
                            // Subtracting half the measured size centres the text on its anchor: a
                            // caption measuring 200 by 40 at (300, 1730) starts at (200, 1710).
                            var textPosition = new PointF(point.X - (textSize.Width / 2), point.Y - (textSize.Height / 2));
                            g.DrawString(text, font, brush, textPosition);
                            // Brushes.Black is a shared system brush and is left alone; only the
                            // SolidBrush made from the palette belongs to this call and is
                            // disposed.
                            if (brush != Brushes.Black) brush.Dispose();
                        }
                    }

                    // The queued bitmaps were already disposed in the drawing loops, so clearing
                    // only drops the references.
                    resultPlaceholer.Clear();
                    resultsLogo.Clear();
                    resultsQr.Clear();
                    resultsStickers.Clear();
                    captureds.Clear();

                    // The clone is needed because result is disposed when this using block ends.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)result.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                // On any failure Image is null and Message carries the exception text, so callers
                // must check Success before using the image.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// The Burger King sheet is the 3-photo sheet of LikeUs: the selected theme's print as the
        /// background, three photos, stickers and, outside preview, logo, QR code and caption. Its
        /// own look comes with the menu's theme files in the request.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse BurgerKing(ImageProcessRequest request) => LikeUs(request);

        /// <summary>
        /// MagicMother repeats LikeUs step for step with the same coordinates, font and fallbacks,
        /// so a layout change made in one method does not reach the other.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse MagicMother(ImageProcessRequest request)
        {
            try
            {
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Images", "General", "captured_");

                // Ensure three images always used
                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));
                // Same padding as LikeUs: with two selected photos nextNumber starts at 3, so only
                // captured_3.jpg is added.
                var nextNumber = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    var newPath = $"{path}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = newPath
                    });
                    nextNumber++;
                }

                captureds = captureds.Where(c => c.IsSelected).ToList();

                // Placeholder images
                var resultPlaceholer = new List<(Bitmap, Point, Size)>();
                // The three brightness-adjusted copies fill the same 540 pixel slots at y 30, 580
                // and 1130; the sources and adjusted images are released when this block ends.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var original1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var original2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var original3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    resultPlaceholer.Add((new Bitmap(original1), new Point(30, 30), new Size(540, 540)));
                    resultPlaceholer.Add((new Bitmap(original2), new Point(30, 580), new Size(540, 540)));
                    resultPlaceholer.Add((new Bitmap(original3), new Point(30, 1130), new Size(540, 540)));
                }

                // Logo
                var resultsLogo = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                {
                    resultsLogo = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };
                }

                var resultsQr = new List<(Bitmap, Point, Size)>();
                // The printed code encodes request.OutputPath; in preview neither it nor the code
                // returned in the response is generated.
                if (!request.IsPreview)
                {
                    resultsQr = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };
                }

                using var privateFonts = new PrivateFontCollection();
                // Load custom font from file
                privateFonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using var captionFont = new Font(privateFonts.Families[0], 28);

                var captions = new List<(string, PointF, Font, Brush)>();
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // Preview skips the caption, though the palette lookup above still runs and still
                // needs SelectedMenu.Pallets to exist.
                if (!request.IsPreview)
                {
                    captions = new List<(string, PointF, Font, Brush)>
                    {
                        (request.Text, new PointF(300, 1730), captionFont,
                            string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                    };
                }

                // Stickers
                var resultsStickers = new List<(Bitmap, Point, Size)>();
                var stickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();

                for (var i = 0; i < stickers.Count; i++)
                {
                    // Sticker slots match LikeUs; with a single selected sticker only the (15,
                    // 365) slot is used.
                    if (i == 0) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2) resultsStickers.Add((new Bitmap(stickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                // Prepare final image
                using (var result = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(result))
                    {
                        // Without a usable theme print nothing is drawn here and the photos land
                        // on a transparent background.
                        if (!string.IsNullOrEmpty(theme?.Print)){
                            using (var printImage = new Bitmap(theme.Print)){
                                g.DrawImage(printImage, 0, 0, 1200, 1800);
                            }
                        }


                        // Draw placeholders
                        foreach (var (bitmap, point, size) in resultPlaceholer)
                        {
                            // ScaleByWidth matches the photo to the 540 pixel slot width before
                            // CropCenter cuts it to 540 pixels high around its centre.
                            using var resizedBitmap = ScaleByWidth(bitmap, size.Width);
                            using (var croppedBitmap = CropCenter(resizedBitmap, size.Width, size.Height))
                            {
                                croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedBitmap, new Rectangle(point, size));
                                using (var pen = new Pen(Color.Black, 2))
                                {
                                    g.DrawRectangle(pen, new Rectangle(point, size));
                                }
                            }

                            bitmap.Dispose();
                        }

                        // Draw logo
                        foreach (var (bitmap, point, size) in resultsLogo)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw QR
                        foreach (var (bitmap, point, size) in resultsQr)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw stickers
                        foreach (var (bitmap, point, size) in resultsStickers)
                        {
                            using (var bitmap1 = new Bitmap(bitmap))
                            {
                                g.DrawImage(bitmap1, new Rectangle(point, size));
                            }

                            bitmap.Dispose();
                        }

                        // Draw texts
                        foreach (var (text, point, font, brush) in captions)
                        {
                            var textSize = g.MeasureString(text, font);
                            var textPosition = new PointF(point.X - (textSize.Width / 2), point.Y - (textSize.Height / 2));
                            g.DrawString(text, font, brush, textPosition);
                            // The palette brush is disposed only after DrawString, since it is
                            // needed until the text is painted.
                            if (brush != Brushes.Black) brush.Dispose();
                        }
                    }

                    resultPlaceholer.Clear();
                    resultsLogo.Clear();
                    resultsQr.Clear();
                    resultsStickers.Clear();
                    captureds.Clear();

                    // Success carries a clone of the composed sheet, and Message is fixed text.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)result.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading files, the font, the palette colour or the QR code
                // ends here with Success false.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message
                };
            }
        }
    }
}
