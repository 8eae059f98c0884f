/*
 * Builds a 1200×1800 composite picture from three captured photos stacked in a left column, with
 * theme artwork and stickers, and outside preview also a logo, a QR code and a caption. Momo and
 * Minecraft run the same steps with the same coordinates. Each pads the photo list to three from
 * files on disk, turns every element into a bitmap with a position and size, draws them onto one
 * canvas in a fixed stacking order, then returns a clone of that canvas. Brightness and Logo are
 * read from the shared MainViewModel.Instance, so it must be set up before either call. Any
 * exception becomes a failed response instead of propagating.
 */
using QRCoder;
using SelfUI.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using SelfUI.ViewModel;
using Point = System.Drawing.Point;
using Brush = System.Drawing.Brush;
using Brushes = System.Drawing.Brushes;
using Pen = System.Drawing.Pen;
using Rectangle = System.Drawing.Rectangle;
using PixelFormat = System.Windows.Media.PixelFormat;
using Font = System.Drawing.Font;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Composes the strip for the Momo menu. The returned Image and QR are new bitmaps that
        /// nothing else here holds.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Momo(ImageProcessRequest request)
        {
            // Failures below, such as a missing photo, theme or font file, or an unparsable
            // foreground colour, are caught and reported through Success false rather than thrown.
            try
            {
                // The canvas and the stretched theme layers use the same 1200×1800 size, so Layer
                // and Print images are scaled to fill the whole canvas whatever their own
                // dimensions.
                const int imageWidth = 1200;
                const int imageHeight = 1800;
                const int displayWidth = 1200;
                const int displayHeight = 1800;

                // Prefix for fallback photos in the executable's Resources/Images/General folder;
                // a number and .jpg are appended below.
                var capturedFileName = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    "Resources",
                    "Images",
                    "General",
                    "captured_"
                );

                List<Models.CapturedModel> captureds = [];
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Padding continues numbering after the selected photos. With one selected, k
                // starts at 2 and captured_2.jpg and captured_3.jpg are added; with none,
                // captured_1 to captured_3 are used. The layout needs three photos; if more than
                // three are selected, all are kept but only the first three are drawn.
                var k = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    var path = $"{capturedFileName}{k}.jpg";
                    captureds.Add(new Models.CapturedModel { IsSelected = true, IsPreview = request.IsPreview, Path = path, });
                    k++;
                }

                captureds = captureds.Where(c => c.IsSelected).ToList();

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> imageParameters = [];
                // Each photo is loaded from its Path and passed through AdjustBrightness with the
                // view model's Brightness truncated to int. Copies are taken with new Bitmap
                // inside the using block because the adjusted bitmaps are disposed when it ends;
                // the copies are disposed one by one in the drawing loop.
                using (var firstBitmap = AdjustBrightness(new Bitmap(captureds[0].Path), (int)MainViewModel.Instance.Brightness))
                using (var secondBitmap = AdjustBrightness(new Bitmap(captureds[1].Path), (int)MainViewModel.Instance.Brightness))
                using (var thirdBitmap = AdjustBrightness(new Bitmap(captureds[2].Path), (int)MainViewModel.Instance.Brightness))
                {
                    // The three 540×540 slots sit at x 30 with tops at 30, 580 and 1130. This
                    // leaves 10 pixels between slots (570 to 580) and ends the column at y 1670,
                    // above the footer row.
                    imageParameters.Add((new Bitmap(firstBitmap), new Point(30, 30), new System.Drawing.Size(540, 540)));
                    imageParameters.Add((new Bitmap(secondBitmap), new Point(30, 580), new System.Drawing.Size(540, 540)));
                    imageParameters.Add((new Bitmap(thirdBitmap), new Point(30, 1130), new System.Drawing.Size(540, 540)));
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> logoParameters = [];
                // Logo, QR code and caption form the footer and are left out in preview, so a
                // preview shows only the photos, theme and stickers.
                if (!request.IsPreview)
                {
                    // The footer logo covers x 30 to 120 and y 1690 to 1780.
                    logoParameters =
                    [
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new System.Drawing.Size(90, 90))
                    ];
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> qrCodeParameters = [];
                if (!request.IsPreview)
                {
                    // The QR code encodes OutputPath and spans x 460 to 570, so its right edge
                    // lines up with the photo column's right edge.
                    qrCodeParameters =
                    [
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new System.Drawing.Size(110, 110))
                    ];
                }

                var fontPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    "Resources",
                    "Fonts",
                    "Ubuntu-Regular.ttf"
                );
                // The font is loaded from a file rather than from installed fonts. Families[0]
                // throws if the file yields no family, which ends in the catch. The collection is
                // declared before textFont, so it is disposed after it.
                using var privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddFontFile(fontPath);
                using var textFont = new Font(privateFontCollection.Families[0], 28f);

                List<(string Text, PointF Position, Font Font, Brush Brush)> textParameters = [];

                // The first selected palette supplies the caption colour as an HTML colour string
                // such as #RRGGBB. With no selected palette or an empty Foreground, black is used.
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    // The point (300, 1730) is the caption's centre, not its corner; the drawing
                    // loop shifts it by half the measured size.
                    textParameters = [(request.Text, new PointF(300, 1730), textFont, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(System.Drawing.ColorTranslator.FromHtml(pallete!.Foreground)))];
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> stickerParameters = [];

                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Only the first three selected stickers are placed, each 190×190 over a different
                // photo. The first goes at (15,365), over the lower left of the first photo. The
                // second goes at (395,915), over the lower right of the second photo, reaching x
                // 585, past the photo edge at 570. The third goes at (15,1465), over the lower
                // left of the third photo. Further selected stickers are ignored.
                for (var i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new System.Drawing.Size(190, 190)));

                    if (i == 1)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new System.Drawing.Size(190, 190)));

                    if (i == 2)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new System.Drawing.Size(190, 190)));

                }

                // Themes
                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                // The result canvas is disposed when the method returns, which is why the response
                // carries a clone.
                using var resultImage = new Bitmap(imageWidth, imageHeight);
                // Drawing order sets the stacking. The theme layer goes at the back, then the
                // photos, then the Print overlay above them, then the logo, QR code, stickers and
                // caption on top.
                using (var graphics = Graphics.FromImage(resultImage))
                {
                    // Draw the layer
                    if (!string.IsNullOrEmpty(selectedTheme?.Layer))
                    {
                        using var layerImageBitmap = new Bitmap(selectedTheme?.Layer!);
                        graphics.DrawImage(layerImageBitmap, 0, 0, displayWidth, displayHeight);
                    }

                    // Draw the captured images
                    foreach (var (bitmap, position, size) in imageParameters)
                    {
                        // ScaleByWidth brings the photo to the slot width, then CropCenter cuts it
                        // to the slot size; the result is drawn into the 540×540 rectangle.
                        using var resizingBitmap = ScaleByWidth(bitmap, size.Width);
                        using var croppedBitmap = CropCenter(resizingBitmap, size.Width, size.Height);
                        croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                        graphics.DrawImage(croppedBitmap, new Rectangle(position, size));

                        using var pen = new Pen(System.Drawing.Color.Black, 2); // The 2 is the border thickness
                        // The outline is drawn after the photo so it sits over the photo's edge.
                        graphics.DrawRectangle(pen, new Rectangle(position, size));

                        // Releases the copy made before the using block ended; after this loop
                        // imageParameters holds only disposed bitmaps.
                        bitmap.Dispose();
                    }

                    // Draw the print layer
                    if (!string.IsNullOrEmpty(selectedTheme?.Print))
                    {
                        // Print is drawn after the photos, so its artwork covers them wherever it
                        // is opaque. It is stretched to the canvas like Layer.
                        using var printImageBitmap = new Bitmap(selectedTheme.Print);
                        graphics.DrawImage(printImageBitmap, 0, 0, displayWidth, displayHeight);
                    }

                    // Draw the logo
                    foreach (var (bitmap, position, size) in logoParameters)
                    {
                        // The tuple's bitmap is copied again for drawing, and then the tuple's own
                        // bitmap is disposed. The QR code and sticker loops follow the same
                        // pattern.
                        using var logoBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(logoBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    // Draw the QR code
                    foreach (var (bitmap, position, size) in qrCodeParameters)
                    {
                        using var qrCodeBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(qrCodeBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    // Stickers are drawn after the logo and QR code, and above the Print layer, so
                    // they stay visible over the theme artwork.
                    foreach (var (bitmap, position, size) in stickerParameters)
                    {
                        using var stickerBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(stickerBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    // Draw the text
                    foreach (var (text, position, font, brush) in textParameters)
                    {
                        // Centring example: for text measured at 200×40, the top-left becomes
                        // (300−100, 1730−20) = (200, 1710).
                        var textSize = graphics.MeasureString(text, font);
                        var textPosition = new PointF(
                            position.X - textSize.Width / 2,
                            position.Y - textSize.Height / 2
                        );
                        graphics.DrawString(text, font, brush, textPosition);
                        // Only a SolidBrush built from the palette is disposed here; Brushes.Black
                        // is a shared stock brush and must not be disposed.
                        if (brush != Brushes.Black) brush.Dispose();
                    }
                }

                // The lists only hold references to bitmaps already disposed in the loops;
                // clearing them leaves nothing pointing at those objects.
                imageParameters.Clear();
                logoParameters.Clear();
                qrCodeParameters.Clear();
                stickerParameters.Clear();
                captureds.Clear();

                // Image is a clone, so it outlives the disposal of resultImage. The returned QR is
                // a separate 130×130 code for OutputPath, distinct from the 110×110 one drawn in
                // the footer, and it is null in preview.
                return new ImageProcessResponse
                {
                    Success = true,
                    Image = (Bitmap)resultImage.Clone(),
                    QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                    Message = "Image processed successfully"
                };
            }
            catch (Exception ex)
            {
                // A failed response carries only the exception message; Image is null and QR keeps
                // its default.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Composes the strip for the Minecraft menu with the same steps, coordinates, drawing
        /// order and preview rules as Momo. A layout change meant for both must be made in each.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Minecraft(ImageProcessRequest request)
        {
            try
            {
                // The canvas and the stretched theme layers share the 1200×1800 size.
                const int imageWidth = 1200;
                const int imageHeight = 1800;
                const int displayWidth = 1200;
                const int displayHeight = 1800;

                var capturedFileName = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    "Resources",
                    "Images",
                    "General",
                    "captured_"
                );

                List<Models.CapturedModel> captureds = [];
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Same padding as Momo: with two selected photos, k starts at 3 and only
                // captured_3.jpg is added.
                int k = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    var path = $"{capturedFileName}{k}.jpg";
                    captureds.Add(new Models.CapturedModel { IsSelected = true, IsPreview = request.IsPreview, Path = path, });
                    k++;
                }

                captureds = captureds.Where(c => c.IsSelected).ToList();

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> imageParameters = [];
                // Copies are made inside the using block because the brightness-adjusted bitmaps
                // are disposed at its end.
                using (var firstBitmap = AdjustBrightness(new Bitmap(captureds[0].Path), (int)MainViewModel.Instance.Brightness))
                using (var secondBitmap = AdjustBrightness(new Bitmap(captureds[1].Path), (int)MainViewModel.Instance.Brightness))
                using (var thirdBitmap = AdjustBrightness(new Bitmap(captureds[2].Path), (int)MainViewModel.Instance.Brightness))
                {
                    imageParameters.Add((new Bitmap(firstBitmap), new Point(30, 30), new System.Drawing.Size(540, 540)));
                    imageParameters.Add((new Bitmap(secondBitmap), new Point(30, 580), new System.Drawing.Size(540, 540)));
                    imageParameters.Add((new Bitmap(thirdBitmap), new Point(30, 1130), new System.Drawing.Size(540, 540)));
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> logoParameters = [];
                // Outside preview, the footer gets the logo at (30,1690), the QR code at
                // (460,1680) and the caption centred on (300,1730).
                if (!request.IsPreview)
                {
                    logoParameters =
                    [
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new System.Drawing.Size(90, 90))
                    ];
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> qrCodeParameters = [];
                if (!request.IsPreview)
                {
                    qrCodeParameters =
                    [
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new System.Drawing.Size(110, 110))
                    ];
                }

                var fontPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                    "Resources",
                    "Fonts",
                    "Ubuntu-Regular.ttf"
                );
                using var privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddFontFile(fontPath);
                using var textFont = new Font(privateFontCollection.Families[0], 28f);

                List<(string Text, PointF Position, Font Font, Brush Brush)> textParameters = [];

                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    textParameters = [(request.Text, new PointF(300, 1730), textFont, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(System.Drawing.ColorTranslator.FromHtml(pallete!.Foreground)))];
                }

                List<(Bitmap Bitmap, Point Position, System.Drawing.Size Size)> stickerParameters = [];

                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Stickers beyond the third selected one get no slot.
                for (var i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new System.Drawing.Size(190, 190)));

                    if (i == 1)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new System.Drawing.Size(190, 190)));

                    if (i == 2)
                        stickerParameters.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new System.Drawing.Size(190, 190)));
                }

                // Themes
                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using var resultImage = new Bitmap(imageWidth, imageHeight);
                // Stacking order is as in Momo: layer, photos, Print, logo, QR code, stickers,
                // caption.
                using (var graphics = Graphics.FromImage(resultImage))
                {
                    // Draw the layer
                    if (!string.IsNullOrEmpty(selectedTheme?.Layer))
                    {
                        using var layerImageBitmap = new Bitmap(selectedTheme?.Layer!);
                        graphics.DrawImage(layerImageBitmap, 0, 0, displayWidth, displayHeight);
                    }

                    // Draw the captured images
                    foreach (var (bitmap, position, size) in imageParameters)
                    {
                        using var resizingBitmap = ScaleByWidth(bitmap, size.Width);
                        using var croppedBitmap = CropCenter(resizingBitmap, size.Width, size.Height);
                        croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                        graphics.DrawImage(croppedBitmap, new Rectangle(position, size));

                        using var pen = new Pen(System.Drawing.Color.Black, 2); // The 2 is the border thickness
                        graphics.DrawRectangle(pen, new Rectangle(position, size));

                        // Disposes the copied photo once it has been drawn.
                        bitmap.Dispose();
                    }

                    // Draw the print layer
                    if (!string.IsNullOrEmpty(selectedTheme?.Print))
                    {
                        using var printImageBitmap = new Bitmap(selectedTheme.Print);
                        graphics.DrawImage(printImageBitmap, 0, 0, displayWidth, displayHeight);
                    }

                    // Draw the logo
                    foreach (var (bitmap, position, size) in logoParameters)
                    {
                        using var logoBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(logoBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    // Draw the QR code
                    foreach (var (bitmap, position, size) in qrCodeParameters)
                    {
                        using var qrCodeBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(qrCodeBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    foreach (var (bitmap, position, size) in stickerParameters)
                    {
                        using var stickerBitmap = new Bitmap(bitmap);
                        graphics.DrawImage(stickerBitmap, new Rectangle(position, size));
                        bitmap.Dispose();
                    }

                    // Draw the text
                    foreach (var (text, position, font, brush) in textParameters)
                    {
                        var textSize = graphics.MeasureString(text, font);
                        var textPosition = new PointF(
                            position.X - textSize.Width / 2,
                            position.Y - textSize.Height / 2
                        );
                        graphics.DrawString(text, font, brush, textPosition);
                        // The stock black brush is left undisposed; only the palette brush is
                        // released.
                        if (brush != Brushes.Black) brush.Dispose();
                    }
                }

                imageParameters.Clear();
                logoParameters.Clear();
                qrCodeParameters.Clear();
                stickerParameters.Clear();
                captureds.Clear();

                // The clone survives the disposal of resultImage at return; QR is null in preview.
                return new ImageProcessResponse
                {
                    Success = true,
                    Image = (Bitmap)resultImage.Clone(),
                    QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                    Message = "Image processed successfully"
                };
            }
            catch (Exception ex)
            {
                // Exceptions become Success false with the exception message.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }
    }
}
