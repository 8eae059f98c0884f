/*
 * Builds a 1200x1800 postcard from four photos. Selected captures are padded with bundled
 * placeholder images up to four, and each is resized, cropped and brightened to fit its slot, then
 * embedded as base64 into an SVG template that SkiaSharp renders to PNG. GDI+ then layers that PNG
 * over the palette background colour and the optional theme print. The logo, QR code, up to four
 * stickers and centred caption text are drawn on top. On success the response carries a clone of
 * the finished bitmap and a QR code for the output path; any exception becomes a failed response
 * carrying its message.
 */
using AForge.Imaging;
using SelfUI.Models;
using SelfUI.ViewModel;
using SkiaSharp;
using Svg.Skia;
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
        /// Preview requests skip the logo and caption and use a stored QR image instead of
        /// generating one.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Postcard(ImageProcessRequest request)
        {
            // Every failure, including missing files or bad colour strings, is caught below and
            // returned as a failed response rather than thrown.
            try
            {
                #region Prepare new Captured images

                // Only a prefix: the padding loop appends a number and ".jpg", giving names such
                // as captured_3.jpg.
                string capturedPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                List<CapturedModel> captureds = [];
                captureds.AddRange(from x in request.Captureds
                                   where x.IsSelected
                                   select x);
                // FILL PICTURES
                int no = captureds.Count + 1;
                // Padding continues the numbering after the real captures. With two selected, no
                // starts at 3 and captured_3.jpg and captured_4.jpg are added. With five or more
                // selected nothing is added, and only indexes 0 to 3 are used below.
                while (captureds.Count < 4)
                {
                    string path = $"{capturedPath}{no}.jpg";
                    captureds.Add(new CapturedModel()
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = path
                    });
                    no++;
                }

                captureds = captureds.Where(c => c.IsSelected).ToList();

                #endregion

                //Resize Images
                string First, Second, Third, Fourth;

                #region First Image

                // Each slot runs the same chain: ScaleByWidth, CropCenter, then AdjustBrightness
                // with the shared view-model brightness truncated to int. Every intermediate sits
                // in its own using, so it is disposed when the block ends. Slot one receives 600
                // and 600x600.
                using (Bitmap image = new(captureds[0].Path))
                {
                    using var resizedBitmap1 = ScaleByWidth(image, 600);
                    using var cropedBitmap1 = CropCenter(resizedBitmap1, 600, 600);
                    using var brightenedBitmap1 = AdjustBrightness(cropedBitmap1, (int)MainViewModel.Instance.Brightness);
                    // RotateNoneFlipNone leaves the pixels unchanged.
                    brightenedBitmap1.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    First = ConvertBitmapToBase64(brightenedBitmap1);
                }

                #endregion

                #region Second Image

                // Slot two receives 475 and 475x570.
                using (Bitmap image = new(captureds[1].Path))
                {
                    using var resizedBitmap2 = ScaleByWidth(image, 475);
                    using var cropedBitmap2 = CropCenter(resizedBitmap2, 475, 570);
                    using var brightenedBitmap2 = AdjustBrightness(cropedBitmap2, (int)MainViewModel.Instance.Brightness);
                    brightenedBitmap2.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    Second = ConvertBitmapToBase64(brightenedBitmap2);
                }

                #endregion

                #region Third Image

                // Slot three receives 472 and 472x567.
                using (Bitmap image = new(captureds[2].Path))
                {
                    using var resizedBitmap3 = ScaleByWidth(image, 472);
                    using var cropedBitmap3 = CropCenter(resizedBitmap3, 472, 567);
                    using var brightenedBitmap3 = AdjustBrightness(cropedBitmap3, (int)MainViewModel.Instance.Brightness);
                    brightenedBitmap3.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    Third = ConvertBitmapToBase64(brightenedBitmap3);
                }

                #endregion

                #region Fourth Image

                // Slot four receives 642 and 642x790.
                using (Bitmap image = new(captureds[3].Path))
                {
                    using var resizedBitmap4 = ScaleByWidth(image, 642);
                    using var cropedBitmap4 = CropCenter(resizedBitmap4, 642, 790);
                    using var brightenedBitmap4 = AdjustBrightness(cropedBitmap4, (int)MainViewModel.Instance.Brightness);
                    brightenedBitmap4.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    Fourth = ConvertBitmapToBase64(brightenedBitmap4);
                }

                #endregion

                //## SVG

                #region Open and Convert Template file

                string schemaPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Postcard", "Svg", "schema.svg");
                // Each {#capturedN} placeholder becomes a data URI labelled image/png. A
                // placeholder missing from the template leaves the text unchanged, so that photo
                // simply does not appear.
                string template = File.ReadAllText(schemaPath, System.Text.Encoding.UTF8);
                template = template.Replace("{#captured1}", $"data:image/png;base64,{First}");
                template = template.Replace("{#captured2}", $"data:image/png;base64,{Second}");
                template = template.Replace("{#captured3}", $"data:image/png;base64,{Third}");
                template = template.Replace("{#captured4}", $"data:image/png;base64,{Fourth}");

                var svg = new SKSvg();

                // Buffer oluştur
                using (MemoryStream stream = new())
                {
                    // Disposing the writer also closes the MemoryStream, so Load must run inside
                    // this block. Flush pushes the buffered text into the stream, and rewinding
                    // lets Load read from the start.
                    using (StreamWriter writer = new(stream))
                    {
                        writer.Write(template);
                        writer.Flush();
                        stream.Position = 0; // Akışı başa sar
                        svg.Load(stream);
                    }
                }

                #endregion

                #region Prepare Template Canvas

                // The canvas takes the SVG picture's cull rectangle, truncated to whole pixels. A
                // width of 1199.7, for example, becomes 1199.
                var bounds = svg.Picture.CullRect;
                var imageSize = new SKSize(bounds.Width, bounds.Height);
                var imageInfo = new SKImageInfo()
                {
                    Width = (int)imageSize.Width,
                    Height = (int)imageSize.Height,
                    ColorType = SKColorType.Bgra8888,
                    AlphaType = SKAlphaType.Premul
                };
                // The surface is cleared to transparent before drawing, so areas the SVG leaves
                // unpainted let the later background colour and theme print show through.
                using var surface = SKSurface.Create(imageInfo);
                var canvas = surface.Canvas;

                // Clear canvas
                canvas.Clear(SKColors.Transparent);

                // Draw picture
                canvas.DrawPicture(svg.Picture);

                #endregion

                #region Draw Additional Items

                // The rendered SVG is re-encoded as PNG into a stream so GDI+ can load it. The
                // stream is rewound for that load and must stay open while the Bitmap built from
                // it is in use.
                using (MemoryStream bitmapStream = new())
                {
                    using SKImage image = surface.Snapshot();
                    using SKData data = image.Encode(SKEncodedImageFormat.Png, 100);
                    data.SaveTo(bitmapStream);
                    bitmapStream.Position = 0;

                    #region Prepare tuple for additional items

                    // The logo appears only in final renders: the view-model logo drawn 90x90 at
                    // (60, 1670).
                    List<(Bitmap bitmap, Point point, Size size)> Logo = [];
                    if (!request.IsPreview)
                    {
                        Logo = [
                        (  bitmap : new Bitmap(MainViewModel.Instance.Logo)
                           , point : new Point(60, 1670)
                           , size : new Size(90, 90))
                     ];
                    }

                    // Both QR variants are drawn into a 190x190 box at y 1608 (1638 - 30), which
                    // gives a 130-pixel code a 30-pixel margin on each side. The preview image
                    // sits at x 860 (1020 - 30 - 130); the generated code from QRUrl sits at x 870
                    // (1030 - 30 - 130).
                    List<(Bitmap bitmap, Point point, Size size)> QR = [
                     (  bitmap : request.IsPreview ? new Bitmap(MainViewModel.Instance.QRPreview) : GenerateQRCode(MainViewModel.Instance.QRUrl, 130, 130)
                        , point : new Point(request.IsPreview ? (1020-30-130) : (1030-30-130), 1638-30)
                        , size : new Size(130+60, 130+60))
                     ];

                    // LOAD EMBADED FONT

                    using PrivateFontCollection privateFonts = new();
                    // The font is loaded from the application's Resources/Fonts folder, and
                    // Families[0] below refers to it.
                    privateFonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));

                    // Use the embedded font
                    using Font embedFont = new(privateFonts.Families[0], (request.Text?.Length>30?0.36f : 0.40f)*100);

                    // The caption is drawn centred on its point (see the text loop). Text over 30
                    // characters has every space turned into a line break, one word per line, and
                    // its centre moves up from y 1710 to 1700. The colour comes from the palette
                    // foreground, defaulting to black.
                    List<(string text, PointF point, Font font, Brush brush)> Text = [];

                    // If no palette is selected, the text is black and the background is not set.
                    PalleteModel pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                    if (!request.IsPreview)
                    {
                        Text = [
                     (  text : request.Text.Length > 30? request.Text.Replace(" ",Environment.NewLine) : request.Text
                        , point : new PointF(310, (request.Text.Length>30?1700:1710))
                        , font : embedFont
                        , brush : !string.IsNullOrEmpty(pallete?.Foreground) ? new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)) : Brushes.Black)
                     ];
                    }

                    List<(Bitmap bitmap, Point point, Size size)> Sticker = [];

                    List<StickerModel> stickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();

                    // Stickers are placed by selection order into four fixed 190x190 spots, and
                    // any beyond the fourth are ignored. The first selected sticker goes to (510,
                    // 75), the fourth to (45, 1260).
                    for (int i = 0; i < stickers.Count; i++)
                    {
                        if (i == 0)
                        {
                            Sticker.Add(new(new Bitmap(stickers[i].Sticker), new Point(510, 75), new Size(190, 190)));
                        }
                        if (i == 1)
                        {
                            Sticker.Add(new(new Bitmap(stickers[i].Sticker), new Point(975, 550), new Size(190, 190)));
                        }
                        if (i == 2)
                        {
                            Sticker.Add(new(new Bitmap(stickers[i].Sticker), new Point(540, 800), new Size(190, 190)));
                        }
                        if (i == 3)
                        {
                            Sticker.Add(new(new Bitmap(stickers[i].Sticker), new Point(45, 1260), new Size(190, 190)));
                        }
                    }

                    // Null when no theme is selected, which skips the theme print below.
                    ThemeModel theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                    #endregion

                    // Prepare final image
                    using Bitmap finalBitmap = new(1200, 1800);


                    using Graphics graphics = Graphics.FromImage(finalBitmap);
                    // Apply Clear Color
                    if (!string.IsNullOrEmpty(pallete?.Background))
                    {
                        // Expects an HTML colour string such as "#FF0000". Without a palette
                        // background, the new 32-bit bitmap keeps its transparent initial pixels.
                        Color color = ColorTranslator.FromHtml(pallete.Background);
                        graphics.Clear(color);
                    }

                    if (!string.IsNullOrEmpty(theme?.Print))
                    {
                        using Bitmap printBitmap = new(theme.Print);
                        // The theme print is stretched over the full canvas and drawn before the
                        // SVG, so the template and photos sit on top of it.
                        graphics.DrawImage(printBitmap, 0, 0, 1200, 1800);
                    }

                    // Draw SVG
                    if (bitmapStream != null && bitmapStream.Length > 0)
                    {
                        using Bitmap bitmap = new(bitmapStream);
                        // The SVG render is drawn at its own size from the origin, not stretched
                        // to 1200x1800.
                        graphics.DrawImage(bitmap, new Rectangle(new Point(0, 0), new Size(bitmap.Width, bitmap.Height)));
                    }

                    // Draw Logo
                    foreach (var (bitmap, point, size) in Logo)
                    {
                        using Bitmap _bitmap = new(bitmap);
                        // A copy is drawn and the source bitmap is disposed straight afterwards.
                        // The drawing order is logo, QR, stickers, then text, so each later layer
                        // covers the earlier ones.
                        graphics.DrawImage(_bitmap, new Rectangle(point, size));
                        bitmap.Dispose();
                    }
                    // Draw QR
                    foreach (var (bitmap, point, size) in QR)
                    {
                        using Bitmap _bitmap = new(bitmap);
                        graphics.DrawImage(_bitmap, new Rectangle(point, size));
                        bitmap.Dispose();
                    }

                    // Draw Stickers
                    foreach (var (bitmap, point, size) in Sticker)
                    {
                        using Bitmap _bitmap = new(bitmap);
                        graphics.DrawImage(_bitmap, new Rectangle(point, size));
                        bitmap.Dispose();
                    }

                    // Draw text                
                    foreach (var (text, point, font, brush) in Text)
                    {
                        // Translating to the point and drawing at minus half the measured size
                        // centres the text there. A block 400 wide at x 310 starts at x 110.
                        SizeF textSize = graphics.MeasureString(text, font);
                        graphics.TranslateTransform(point.X, point.Y);
                        graphics.DrawString(text, font, brush, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                        // Brushes.Black is a shared system brush and must not be disposed; only a
                        // palette SolidBrush created above is released.
                        if (brush != Brushes.Black) brush.Dispose();
                        // Resetting keeps this translation from shifting any later drawing.
                        graphics.ResetTransform();
                    }

                    // Clear Resources
                    Logo.Clear();
                    // The bitmaps were already disposed in the draw loops, so only the list
                    // entries remain to clear.
                    QR.Clear();
                    Sticker.Clear();
                    captureds.Clear();

                    #endregion

                    // last control to generate image
                    #region Generate Response

                    ImageProcessResponse response = new()
                    {
                        Success = true,
                        Image = (Bitmap)finalBitmap.Clone(),
                        QR = GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };

                    #endregion

                    // The response holds a clone of the final bitmap, which outlives the disposal
                    // of finalBitmap and graphics when this scope ends. Its QR code is generated
                    // from OutputPath rather than QRUrl.
                    return response;
                }
            }
            catch (Exception ex)
            {
                // A failure returns null for both images, with the exception message appended to
                // the error text.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message,
                    QR = null
                };
            }
        }
    }
}
