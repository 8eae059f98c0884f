/*
 * Builds 1200x1800 print sheets from captured photos, the selected theme, palette and stickers,
 * and, unless the request is a preview, a logo, a QR code and a caption. CaribouStyle and
 * Photodate follow the same path. They pick the selected captures and pad them with default
 * captured_N.jpg files, then load and brightness-adjust each photo into its own Bitmap copy.
 * Logos, QR codes, captions and stickers are queued as position-and-size lists and painted onto
 * one canvas in a fixed layer order. Both read Brightness and Logo from the shared
 * MainViewModel.Instance and call AdjustBrightness, ScaleByWidth, CropCenter and GenerateQRCode
 * from the rest of the partial class. The caller gets a cloned bitmap, and any exception becomes a
 * failed response instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using AForge.Imaging;
using AForge.Imaging.Filters;
using MethodDecorator.Fody.Interfaces;
using QRCoder;
using SelfUI.Models;
using SelfUI.ViewModel;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Lays out two photos as two identical 600-pixel-wide strips side by side, left strip at
        /// x=60 and its copy at x=660. Each strip holds its own logo, QR code, caption and
        /// stickers.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse CaribouStyle(ImageProcessRequest request)
        {
            try
            {
                // Prefix for fallback images next to the executing assembly; a number and ".jpg"
                // are appended below.
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");

                List<CapturedModel> list = new List<CapturedModel>();
                // Only selected captures count, in the order they appear in request.Captureds.
                list.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Fallback numbering continues after the real captures. For example, one selected
                // capture gives index 2, so captured_2.jpg fills the second slot. With two or more
                // selected, nothing is added and only the first two are used.
                var index = list.Count + 1;
                while (list.Count < 2)
                {
                    string imagepath = $"{path}{index}.jpg";
                    list.Add(new CapturedModel { IsSelected = true, IsPreview = true, Path = imagepath });
                    index++;
                }

                // The fallback entries are created with IsSelected = true, so this filter keeps
                // them and the count stays at least two.
                list = list.Where(c => c.IsSelected).ToList();

                var photos = new List<(Bitmap image, Point point, Size size)>();
                // Each source is disposed at the end of this block, so every slot below gets its
                // own Bitmap copy. The drawing loop can then dispose each copy on its own.
                using (var source1 = new Bitmap(list[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(list[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                {
                    // Slots 1 and 2 form the left strip: a 480x480 photo at the top (y=60) and one
                    // lower down (y=1140).
                    photos.Add((new Bitmap(image1), new Point(60, 60), new Size(480, 480)));
                    photos.Add((new Bitmap(image2), new Point(60, 1140), new Size(480, 480)));
                    // Slots 3 and 4 repeat the same two photos 600 pixels to the right, for the
                    // second strip.
                    photos.Add((new Bitmap(image1), new Point(660, 60), new Size(480, 480)));
                    photos.Add((new Bitmap(image2), new Point(660, 1140), new Size(480, 480)));
                }

                var imageLogo = new List<(Bitmap image, Point point, Size size)>();
                // Logo, QR code and caption are skipped for previews, so their lists stay empty
                // and their drawing loops do nothing.
                if (!request.IsPreview)
                {
                    imageLogo = new List<(Bitmap image, Point point, Size size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(60, 1650), new Size(91,91)),
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(660, 1650), new Size(91,91))
                    };
                }

                var image_qrcode = new List<(Bitmap image, Point point, Size size)>();
                if (!request.IsPreview)
                {
                    image_qrcode = new List<(Bitmap image, Point point, Size size)>
                    {
                        (GenerateQRCode(request.OutputPath, 130, 130), new Point(445, 1638), new Size(130,130)),
                        (GenerateQRCode(request.OutputPath, 130, 130), new Point(1045, 1638), new Size(130,130))
                    };
                }

                using PrivateFontCollection fonts = new PrivateFontCollection();
                // The font file must exist beside the assembly; if loading fails, the exception
                // ends in the catch block below. Families[0] takes the first family the file adds.
                fonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using Font font = new Font(fonts.Families[0], 28);

                var texts = new List<(string text, PointF point, Font font, Brush foreground)>();

                // Only the first selected palette is used. If none is selected, pallete is null
                // and the caption falls back to black.
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    texts = new List<(string text, PointF point, Font font, Brush foreground)>
                    {
                        (request.Text, new PointF(300, 1725), font, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete?.Foreground))),
                        (request.Text, new PointF(600 + 300, 1725), font, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete?.Foreground))),
                    };
                }

                var imageStricker = new List<(Bitmap image, Point point, Size size)>();
                var stickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();

                // Only the first two selected stickers are placed, each once per strip. Any
                // further selected stickers are ignored.
                for (int i = 0; i < stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(10, 367), new Size(190, 190)));
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(610, 367), new Size(190, 190)));
                    }

                    if (i == 1)
                    {
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(10, 1435), new Size(190, 190)));
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(610, 1435), new Size(190, 190)));
                    }
                }

                // The first selected theme supplies the full-page print drawn under everything
                // else; with none, no print is drawn.
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                // The canvas is disposed at method exit, which is why the response returns a clone
                // of it.
                using var resultImg = new Bitmap(1200, 1800);
                using (var g = System.Drawing.Graphics.FromImage(resultImg))
                {
                    // CaribouStyle fills no background, so any area the print does not cover keeps
                    // the new bitmap's initial pixels.
                    if(!string.IsNullOrEmpty(theme?.Print))
                    {
                        using var printImage = new Bitmap(theme?.Print);
                        g.DrawImage(printImage, 0, 0, 1200, 1800);
                    }                   

                    // Photos are painted after the print and framed with a 2-pixel black
                    // rectangle. Logos, QR codes, stickers and captions are drawn later, so they
                    // sit on top of the photos.
                    foreach (var i in photos)
                    {
                        // The photo passes through ScaleByWidth at the slot width, then CropCenter
                        // at the slot width and height, before it is drawn into the slot
                        // rectangle.
                        using var resized = ScaleByWidth(i.image, i.size.Width);
                        using var cropped = CropCenter(resized, i.size.Width, i.size.Height);
                        cropped.RotateFlip(RotateFlipType.RotateNoneFlipNone);

                        g.DrawImage(cropped, new Rectangle(i.point, i.size));

                        // Create pen.
                        using Pen blackPen = new Pen(Color.Black, 2);

                        // Draw rectangle to screen.
                        g.DrawRectangle(blackPen, new Rectangle(i.point, i.size));

                        // Disposes the copy made for this slot; each slot holds its own copy, so
                        // this frees no other entry.
                        i.image.Dispose();
                    }

                    foreach (var i in imageLogo)
                    {
                        using var logoImage = new Bitmap(i.image);
                        g.DrawImage(logoImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    foreach (var i in image_qrcode)
                    {
                        using var newImage = new Bitmap(i.image);
                        g.DrawImage(newImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    foreach (var i in imageStricker)
                    {
                        using var newImage = new Bitmap(i.image);
                        g.DrawImage(newImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    // Each caption is centered on its anchor point, not drawn from its top-left
                    // corner.
                    foreach (var t in texts)
                    {
                        SizeF textSize = g.MeasureString(t.text, t.font);
                        // For example, if the measured text is 200x40 at anchor (300,1725), the
                        // top-left is (200,1705).
                        PointF topLeft = new PointF(t.point.X - textSize.Width / 2, t.point.Y - (textSize.Height / 2));
                        g.DrawString(t.text, t.font, t.foreground, topLeft);
                        // The shared Brushes.Black is left alone; only the SolidBrush created from
                        // the palette colour is disposed here.
                        if (t.foreground != Brushes.Black) t.foreground.Dispose();
                    }
                }

                // Every bitmap in these lists was already disposed while drawing, so clearing them
                // only drops the references.
                photos.Clear();
                imageLogo.Clear();
                image_qrcode.Clear();
                imageStricker.Clear();
                list.Clear();

                // The QR code is generated again for the response, separate from the copies drawn
                // on the sheet; previews return no QR.
                return new ImageProcessResponse
                {
                    Success = true,
                    Image = (Bitmap)resultImg.Clone(),
                    QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                    Message = "Image processed successfully"
                };
            }
            catch (Exception ex)
            {
                // Errors such as a missing image file, a bad HTML colour or too few entries for
                // the indexes above end here. The response has no image and no QR.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Lays out one large photo on top (1080x1050) and two smaller photos side by side below
        /// (525x480 each), with a single logo, QR code and centered caption along the bottom.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Photodate(ImageProcessRequest request)
        {
            try
            {
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");

                List<CapturedModel> list = new List<CapturedModel>();
                list.AddRange(request.Captureds.Where(x => x.IsSelected));

                var index = list.Count + 1;
                // Pads to three entries. For example, with one selected capture, captured_2.jpg
                // and captured_3.jpg are added.
                while (list.Count < 3)
                {
                    string imagepath = $"{path}{index}.jpg";
                    list.Add(new CapturedModel { IsSelected = true, IsPreview = true, Path = imagepath });
                    index++;
                }

                list = list.Where(c => c.IsSelected).ToList();

                // Each photo is loaded and disposed in its own block, so at most one source and
                // its adjusted image are open at a time.
                var photos = new List<(Bitmap image, Point point, Size size)>();
                using (var source1 = new Bitmap(list[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                {
                    photos.Add((new Bitmap(image1), new Point(60, 60), new Size(1080, 1050)));
                }
                using (var source2 = new Bitmap(list[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                {
                    // The lower-left slot spans x 60 to 585.
                    photos.Add((new Bitmap(image2), new Point(60, 1140), new Size(525, 480)));
                }
                using (var source3 = new Bitmap(list[2].Path))
                using (var image3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    // Starting at x=615 leaves a 30-pixel gap after the lower-left slot and ends
                    // at 1140, matching the right edge of the top photo.
                    photos.Add((new Bitmap(image3), new Point(615, 1140), new Size(525, 480)));
                }

                var imageLogo = new List<(Bitmap image, Point point, Size size)>();
                if (!request.IsPreview)
                {
                    imageLogo = new List<(Bitmap image, Point point, Size size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(60, 1638), new Size(91,91))
                    };
                }

                var image_qrcode = new List<(Bitmap image, Point point, Size size)>();
                if (!request.IsPreview)
                {
                    image_qrcode = new List<(Bitmap image, Point point, Size size)>
                    {
                        (GenerateQRCode(request.OutputPath, 130, 130), new Point(1030, 1638), new Size(130,130))
                    };
                }

                using PrivateFontCollection fonts = new PrivateFontCollection();
                // Same font file as CaribouStyle, at size 36 for a single caption.
                fonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using Font font = new Font(fonts.Families[0], 36);

                var texts = new List<(string text, PointF point, Font font, Brush foreground)>();

                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    // The IsNullOrEmpty check on pallete?.Foreground ensures pallete is not null
                    // when pallete.Foreground is read.
                    texts = new List<(string text, PointF point, Font font, Brush foreground)>
                    {
                        (request.Text, new PointF(600, 1683), font, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground))),
                    };
                }

                var imageStricker = new List<(Bitmap image, Point point, Size size)>();
                var stickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();

                // Up to three selected stickers are placed: top right, lower left near the small
                // photos, then lower right. Any beyond the third are ignored.
                for (int i = 0; i < stickers.Count; i++)
                {
                    if (i == 0)
                    {
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(980, 34), new Size(190, 190)));
                    }

                    if (i == 1)
                    {
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(35, 1125), new Size(190, 190)));
                    }

                    if (i == 2)
                    {
                        imageStricker.Add((new Bitmap(stickers[i].Sticker), new Point(980, 1430), new Size(190, 190)));
                    }
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                using var resultImg = new Bitmap(1200, 1800);
                using (var g = System.Drawing.Graphics.FromImage(resultImg))
                {
                    // The palette background fills the whole canvas first, so the theme print
                    // drawn next can cover it.
                    if (!string.IsNullOrEmpty(pallete?.Background))
                    {
                        var backgroundColor = ColorTranslator.FromHtml(pallete.Background);
                        g.Clear(backgroundColor);
                    }

                    // When both a background and a print exist, the print is drawn over the
                    // background colour.
                    if (!string.IsNullOrEmpty(theme?.Print))
                    {
                        using var printImage = new Bitmap(theme?.Print);
                        g.DrawImage(printImage, 0, 0, 1200, 1800);
                    }

                    foreach (var i in photos)
                    {
                        using var resized = ScaleByWidth(i.image, i.size.Width);
                        using var cropped = CropCenter(resized, i.size.Width, i.size.Height);
                        cropped.RotateFlip(RotateFlipType.RotateNoneFlipNone);

                        g.DrawImage(cropped, new Rectangle(i.point, i.size));

                        // Create pen.
                        using Pen blackPen = new Pen(Color.Black, 2);

                        // Draw rectangle to screen.
                        g.DrawRectangle(blackPen, new Rectangle(i.point, i.size));

                        i.image.Dispose();
                    }

                    foreach (var i in imageLogo)
                    {
                        using var logoImage = new Bitmap(i.image);
                        g.DrawImage(logoImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    foreach (var i in image_qrcode)
                    {
                        using var newImage = new Bitmap(i.image);
                        g.DrawImage(newImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    foreach (var i in imageStricker)
                    {
                        using var newImage = new Bitmap(i.image);
                        g.DrawImage(newImage, new Rectangle(i.point, i.size));
                        i.image.Dispose();
                    }

                    foreach (var t in texts)
                    {
                        SizeF textSize = g.MeasureString(t.text, t.font);

                        // Establecer el origen de transformación en las coordenadas donde se debe dibujar el texto
                        g.TranslateTransform(t.point.X, t.point.Y);

                        // The translation moves the origin to the anchor, so drawing at minus half
                        // the measured size centers the text on (600,1683).
                        g.DrawString(t.text, t.font, t.foreground, new PointF(-textSize.Width / 2, -textSize.Height / 2));

                        // Restaurar la transformación de coordenadas original
                        g.ResetTransform();
                        // Same brush rule as CaribouStyle: only brushes made from the palette
                        // colour are disposed.
                        if (t.foreground != Brushes.Black) t.foreground.Dispose();
                    }

                    photos.Clear();
                    imageLogo.Clear();
                    image_qrcode.Clear();
                    imageStricker.Clear();
                    list.Clear();
                }

                // The clone outlives the canvas disposed at method exit; the QR code is
                // regenerated as in CaribouStyle.
                return new ImageProcessResponse
                {
                    Success = true,
                    Image = (Bitmap)resultImg.Clone(),
                    QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                    Message = "Image processed successfully"
                };
            }
            catch (Exception ex)
            {
                // Any failure while loading, drawing or generating QR codes is reported only
                // through Message, with Success false.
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
