/*
 * Builds a photo-strip print as a 1200x1800 bitmap from the request's selected captures. When
 * fewer than three captures are selected, bundled sample photos fill the empty slots. Each method
 * first collects its layers as lists of (image, position, size) or (text, point, font, brush)
 * tuples. It then draws them in a fixed order: theme background, framed photos, logo, QR code,
 * stickers, caption, so each later layer sits on top. Logo, QR code and caption appear only when
 * the request is not a preview, and any exception comes back as a failed ImageProcessResponse
 * instead of being thrown.
 */
using QRCoder;
using SelfUI.Models;
using SelfUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {

        /// <summary>
        /// Composes the print for one layout: three photos in a left column, with logo, QR code,
        /// caption and stickers added on real prints. This method and IxteNix differ only in the
        /// photo frame colour.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Oscar(ImageProcessRequest request)
        {
            // Every failure inside, such as a missing image file or an unparsable colour string,
            // ends in the catch below, which returns Success false with the exception message.
            try
            {
                // Prefix for fallback photos beside the executing assembly; a number and ".jpg"
                // are appended below, giving for example Resources/Images/General/captured_2.jpg.
                string capturedPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");

                List<CapturedModel> captureds = new List<CapturedModel>();
                // Only selected captures are taken; if more than three are selected, only the
                // first three are drawn, since only indices 0 to 2 are read below.
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected).ToList());

                // Numbering continues after the real photos, so fallbacks fill the remaining
                // slots: with one selected capture nextNumber starts at 2 and captured_2.jpg and
                // captured_3.jpg are added; with none, captured_1 to captured_3 are used.
                int nextNumber = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    string path = $"{capturedPath}{nextNumber}.jpg";
                    // Filler entries are marked selected so the filter that follows keeps them.
                    captureds.Add(new CapturedModel()
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = path,
                    });

                    nextNumber++;
                }

                // After padding the list holds at least three selected entries, which the three
                // indexed reads below rely on.
                captureds = captureds.Where(c => c.IsSelected).ToList();

                List<(Bitmap, Point, Size)> _Captured = new List<(Bitmap, Point, Size)>();
                // Each source is brightness-adjusted with the view model's Brightness truncated to
                // int. Copies are made inside the block because the sources and adjusted images
                // are disposed when it ends; each copy is disposed later, after drawing.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var image3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    // Photos form a left column at x 30 to 570: 540-pixel squares at y 30, 580 and
                    // 1130, leaving 10-pixel gaps and ending at y 1670, above the logo and QR row.
                    _Captured.Add((new Bitmap(image1), new Point(30, 30), new Size(540, 540)));
                    _Captured.Add((new Bitmap(image2), new Point(30, 580), new Size(540, 540)));
                    _Captured.Add((new Bitmap(image3), new Point(30, 1130), new Size(540, 540)));
                }

                // Logo
                List<(Bitmap, Point, Size)> _Logo = new List<(Bitmap, Point, Size)>();
                // Preview renders skip the logo, QR code and caption, leaving those lists empty so
                // their drawing loops do nothing.
                if (!request.IsPreview)
                    _Logo = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };

                // QR
                List<(Bitmap, Point, Size)> _QR = new List<(Bitmap, Point, Size)>();
                // The QR code drawn on the print encodes the output path at 110 by 110 and sits at
                // the right end of the bottom row, x 460 to 570, y 1680 to 1790.
                if (!request.IsPreview)
                    _QR = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };

                // Text
                using PrivateFontCollection privateFontCollection = new PrivateFontCollection();
                // The font comes from the bundled Ubuntu-Regular.ttf, and Families[0] below is the
                // family from that single file; both stay alive until the try block ends, after
                // drawing.
                privateFontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using Font customFont = new Font(privateFontCollection.Families[0], 28);
                List<(string, PointF, Font, Brush)> _Text = new List<(string, PointF, Font, Brush)>();
                // With no selected palette or an empty Foreground the caption is black; otherwise
                // Foreground is parsed as an HTML colour, for example "#FFFFFF" gives white, and
                // an unparsable value throws into the catch.
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // The caption point is its centre, horizontally centred on the 600-pixel left half
                // and vertically between the logo and the QR code.
                if (!request.IsPreview)
                    _Text = new List<(string, PointF, Font, Brush)>()
                {
                    (request.Text, new PointF(300, 1730), customFont, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                };

                // Sticker
                List<(Bitmap, Point, Size)> _Stickler = new List<(Bitmap, Point, Size)>();
                // Stickers are added even in preview. Only the first three selected stickers get a
                // slot; further ones are ignored because no branch matches an index of 3 or more.
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    // Each 190-pixel sticker overlaps a photo edge: the first spans x 15 to 205, y
                    // 365 to 555 over the lower left of photo one, the second x 395 to 585, y 915
                    // to 1105 over the right edge of photo two, the third x 15 to 205, y 1465 to
                    // 1655 over the lower left of photo three.
                    if (i == 0)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                // Bakcground
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                // The canvas is disposed when this block ends, so the response carries a clone of
                // it.
                using (Bitmap image = new Bitmap(1200, 1800))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        // Without a selected theme or with an empty Print path no background is
                        // drawn and the canvas keeps its initial transparent pixels; otherwise the
                        // theme image is stretched to the full 1200 by 1800.
                        if (!string.IsNullOrEmpty(theme?.Print))
                            using (Bitmap bitmap = new Bitmap(theme.Print))
                                g.DrawImage(bitmap, 0, 0, 1200, 1800);

                        foreach (var item in _Captured)
                        {
                            // Each photo goes through ScaleByWidth with the slot width, then
                            // CropCenter with the slot size, before being drawn into its 540 by
                            // 540 rectangle.
                            using var resizedImage = ScaleByWidth(item.Item1, item.Item3.Width);
                            using (var croppedImage = CropCenter(resizedImage, item.Item3.Width, item.Item3.Height))
                            {
                                croppedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedImage, new Rectangle(item.Item2, item.Item3));

                                // The 2-pixel outline is drawn after the photo on the same
                                // rectangle, so it sits over the photo's border pixels.
                                using (Pen pen = new Pen(Color.Goldenrod, 2))
                                    g.DrawRectangle(pen, new Rectangle(item.Item2, item.Item3));
                            }
                            // The copy made earlier is released once drawn.
                            item.Item1.Dispose();
                        }

                        foreach (var item in _Logo)
                        {
                            // A further copy is drawn and disposed, then the list's own bitmap is
                            // released, so no bitmap from the list outlives its loop.
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        foreach (var item in _QR)
                        {
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        // Stickers are drawn after the logo and QR code but before the caption, so
                        // they cover photo edges while the caption stays uppermost.
                        foreach (var item in _Stickler)
                        {
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        foreach (var item in _Text)
                        {
                            // MeasureString gives the text's size in this font; subtracting half
                            // of each dimension turns the stored point into the top-left corner,
                            // so the caption stays centred on (300, 1730) whatever its length.
                            var _measurements = g.MeasureString(item.Item1, item.Item3);
                            var rectangle = new PointF(item.Item2.X - (_measurements.Width / 2), item.Item2.Y - (_measurements.Height / 2));
                            g.DrawString(item.Item1, item.Item3, item.Item4, rectangle);
                            // Only a brush built from the palette is disposed; Brushes.Black is a
                            // shared static brush and has to stay usable for later calls.
                            if (item.Item4 != Brushes.Black) item.Item4.Dispose();
                        }
                    }

                    // Clearing only empties the lists; their bitmaps were already disposed in the
                    // loops.
                    _Captured.Clear();
                    _Logo.Clear();
                    _QR.Clear();
                    _Stickler.Clear();
                    captureds.Clear();

                    // QR is a separate 130 by 130 code for the same output path, generated again
                    // instead of reusing the drawn 110-pixel one, and null for previews.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)image.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                // On failure Image is null and QR is left unset, so callers need to check Success
                // before using either.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }


        /// <summary>
        /// Runs the same pipeline as Oscar step for step, with the same fallbacks, preview rules,
        /// layer order and error handling; only the pen used to outline the photos changes.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse IxteNix(ImageProcessRequest request)
        {
            try
            {
                string capturedPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");

                List<CapturedModel> captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected).ToList());

                // With three or more selected captures this loop never runs and nextNumber goes
                // unused.
                int nextNumber = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    string path = $"{capturedPath}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel()
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = path,
                    });

                    nextNumber++;
                }

                captureds = captureds.Where(c => c.IsSelected).ToList();

                List<(Bitmap, Point, Size)> _Captured = new List<(Bitmap, Point, Size)>();
                // Brightness is read from the shared view model once per photo, so all three use
                // the value current at this moment.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var image3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    _Captured.Add((new Bitmap(image1), new Point(30, 30), new Size(540, 540)));
                    _Captured.Add((new Bitmap(image2), new Point(30, 580), new Size(540, 540)));
                    _Captured.Add((new Bitmap(image3), new Point(30, 1130), new Size(540, 540)));
                }

                // Logo
                List<(Bitmap, Point, Size)> _Logo = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                    _Logo = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };

                // QR
                List<(Bitmap, Point, Size)> _QR = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                    _QR = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };

                // Text
                using PrivateFontCollection privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using Font customFont = new Font(privateFontCollection.Families[0], 28);
                List<(string, PointF, Font, Brush)> _Text = new List<(string, PointF, Font, Brush)>();
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                // The caption is built only for final prints, with the same palette fallback to
                // black as in Oscar.
                if (!request.IsPreview)
                    _Text = new List<(string, PointF, Font, Brush)>()
                {
                    (request.Text, new PointF(300, 1730), customFont, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                };

                // Sticker
                List<(Bitmap, Point, Size)> _Stickler = new List<(Bitmap, Point, Size)>();
                // Selection order decides placement: the first selected sticker always lands on
                // photo one, the second on photo two, the third on photo three.
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2)
                        _Stickler.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                // Bakcground
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                // Same 1200 by 1800 canvas as Oscar, cloned into the response before disposal.
                using (Bitmap image = new Bitmap(1200, 1800))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    {
                        if (!string.IsNullOrEmpty(theme?.Print))
                            using (Bitmap bitmap = new Bitmap(theme.Print))
                                g.DrawImage(bitmap, 0, 0, 1200, 1800);

                        foreach (var item in _Captured)
                        {
                            using var resizedImage = ScaleByWidth(item.Item1, item.Item3.Width);
                            using (var croppedImage = CropCenter(resizedImage, item.Item3.Width, item.Item3.Height))
                            {
                                croppedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedImage, new Rectangle(item.Item2, item.Item3));

                                // The black 2-pixel frame is drawn over the photo just placed,
                                // tracing the edge of its 540-pixel slot.
                                using (Pen pen = new Pen(Color.Black, 2))
                                    g.DrawRectangle(pen, new Rectangle(item.Item2, item.Item3));
                            }
                            item.Item1.Dispose();
                        }

                        foreach (var item in _Logo)
                        {
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        foreach (var item in _QR)
                        {
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        foreach (var item in _Stickler)
                        {
                            using (Bitmap b = new Bitmap(item.Item1))
                                g.DrawImage(b, new Rectangle(item.Item2, item.Item3));
                            item.Item1.Dispose();
                        }

                        // The caption is centred on its stored point by offsetting half its
                        // measured width and height.
                        foreach (var item in _Text)
                        {
                            var _measurements = g.MeasureString(item.Item1, item.Item3);
                            var rectangle = new PointF(item.Item2.X - (_measurements.Width / 2), item.Item2.Y - (_measurements.Height / 2));
                            g.DrawString(item.Item1, item.Item3, item.Item4, rectangle);
                            // The static black brush is left alone; only a palette brush created
                            // for this call is disposed.
                            if (item.Item4 != Brushes.Black) item.Item4.Dispose();
                        }
                    }

                    _Captured.Clear();
                    _Logo.Clear();
                    _QR.Clear();
                    _Stickler.Clear();
                    captureds.Clear();

                    // As in Oscar, the returned image is a clone, and the response QR code is
                    // regenerated at 130 pixels and skipped for previews.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)image.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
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
