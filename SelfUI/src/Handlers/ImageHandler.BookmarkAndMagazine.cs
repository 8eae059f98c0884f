/*
 * Builds the printable 1200×1800 sheets for the bookmark and magazine layouts and returns each one
 * as a bitmap inside an ImageProcessResponse. Bookmark turns the first two selected captures into
 * 480×480 base64 images and injects them into an SVG template. It renders that template with
 * SkiaSharp to a PNG, then composes the PNG with GDI+ over a pallet background and a theme print.
 * Magazine stretches one capture across the whole sheet and lays the theme print over it. Both
 * methods then add logos and QR codes (skipped in preview) and up to two stickers, and Bookmark
 * also adds centred text; later draws cover earlier ones. Both read brightness and logo from the
 * shared MainViewModel instance and turn any exception into a failed response instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using QRCoder;
using SelfUI.Models;
using SelfUI.ViewModel;
using SkiaSharp;
using Svg.Skia;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// The sheet holds two identical 600-pixel-wide strips side by side, so every right-hand
        /// overlay sits 600 pixels to the right of its left-hand twin. For example, logos are at x
        /// 40 and 640, QR codes at 455 and 1055, and text centres at 300 and 900.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Bookmark(ImageProcessRequest request)
        {
            // Any exception, including a missing file or an unselected pallet, is caught below and
            // returned as Success = false with the exception message.
            try
            {
                // Ends in a file-name prefix rather than a folder; the padding loop appends a
                // number and ".jpg" to it.
                string rootPath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                List<CapturedModel> captures = new List<CapturedModel>();
                captures.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Pads the list up to four entries with bundled sample images so the two template
                // slots always have a source. For example, one selected capture gives nextNumber 2
                // and adds captured_2.jpg, captured_3.jpg and captured_4.jpg, while no selection
                // adds captured_1.jpg through captured_4.jpg. Five or more selected captures get
                // no padding, and only the first two are ever used.
                int nextNumber = captures.Count + 1;
                while (captures.Count < 4)
                {
                    string path = $"{rootPath}{nextNumber}.jpg";
                    captures.Add(new CapturedModel { IsSelected = true, IsPreview = true, Path = path });
                    nextNumber++;
                }
                captures = captures.Where(x => x.IsSelected).ToList();

                string first, second;
                // Each capture is scaled to a width of 480, cropped from the centre to 480×480,
                // and brightness-adjusted with the shared setting. The nested usings dispose every
                // intermediate bitmap before the next capture is loaded.
                using (Bitmap image1 = new Bitmap(captures[0].Path))
                using (Bitmap scaledImage1 = ScaleByWidth(image1, 480))
                using (Bitmap croppedImage1 = CropCenter(scaledImage1, 480, 480))
                using (Bitmap brightImage1 = AdjustBrightness(croppedImage1, (int)MainViewModel.Instance.Brightness))
                {
                    brightImage1.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    // The base64 text becomes a data URI embedded straight into the SVG markup
                    // below.
                    first = ConvertBitmapToBase64(brightImage1);
                }

                using (Bitmap image2 = new Bitmap(captures[1].Path))
                using (Bitmap scaledImage2 = ScaleByWidth(image2, 480))
                using (Bitmap croppedImage2 = CropCenter(scaledImage2, 480, 480))
                using (Bitmap brightImage2 = AdjustBrightness(croppedImage2, (int)MainViewModel.Instance.Brightness))
                {
                    brightImage2.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    second = ConvertBitmapToBase64(brightImage2);
                }

                // The template is read as UTF-8 text so its placeholders can be replaced by plain
                // string substitution.
                string svgFilePath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "Bookmark", "Svg", "schema.svg");
                string svgContent = System.IO.File.ReadAllText(svgFilePath, Encoding.UTF8);
                // Replace swaps every occurrence of a placeholder, so a template that repeats
                // {#captured1} shows the same photo in each spot.
                svgContent = svgContent.Replace("{#captured1}", $"data:image/png;base64,{first}");
                svgContent = svgContent.Replace("{#captured2}", $"data:image/png;base64,{second}");

                // SKSvg is loaded from a stream, so the edited markup is written into memory first
                // instead of to a file.
                SKSvg svg = new SKSvg();
                using (MemoryStream stream = new MemoryStream())
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(svgContent);
                    // Flush pushes the writer's buffered text into the stream, and the rewind lets
                    // Load read it from the start; without both, Load would see an empty or
                    // partial document.
                    writer.Flush();
                    stream.Position = 0;
                    svg.Load(stream);
                }

                // The render surface takes the size of the SVG picture's cull rectangle, truncated
                // to whole pixels. The PNG is drawn later at its own size from the sheet's
                // top-left corner, so a template other than 1200×1800 would be clipped or would
                // leave the lower-right uncovered.
                var bounds = svg.Picture.CullRect;
                var size = new SKSize(bounds.Width, bounds.Height);
                var info = new SKImageInfo
                {
                    Width = (int)size.Width,
                    Height = (int)size.Height,
                    ColorType = SKColorType.Rgba8888,
                    AlphaType = SKAlphaType.Premul
                };

                using (SKSurface surface = SKSurface.Create(info))
                {
                    SKCanvas canvas = surface.Canvas;
                    // Clearing to transparent keeps the template's empty areas see-through, so the
                    // pallet background and theme print show through once the PNG is laid over
                    // them.
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svg.Picture);

                    using (MemoryStream stream = new MemoryStream())
                    {
                        using (SKImage image = surface.Snapshot())
                        using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            data.SaveTo(stream);
                        }
                        // Rewound so the sheet below reads the PNG from its start.
                        stream.Position = 0;

                        List<(Bitmap bitmap, Point position, Size size)> logos = new List<(Bitmap, Point, Size)> { };
                        // Preview renders leave the logo, QR and text lists empty, so only the
                        // background, print, template and stickers appear.
                        if(!request.IsPreview)
                        {
                            logos = new List<(Bitmap, Point, Size)>
                            {
                                (bitmap: new Bitmap(MainViewModel.Instance.Logo), position: new Point(40, 1670), size: new Size(90, 90)),
                                (bitmap: new Bitmap(MainViewModel.Instance.Logo), position: new Point(640, 1670), size: new Size(90, 90)),
                            };
                        }

                        List<(Bitmap bitmap, Point position, Size size)> qrcodes = new List<(Bitmap, Point, Size)> { };
                        if (!request.IsPreview)
                        {
                            qrcodes = new List<(Bitmap, Point, Size)>
                            {
                                (bitmap: GenerateQRCode(request.OutputPath, 130, 130), position: new Point(455, 1650), size: new Size(130, 130)),
                                (bitmap: GenerateQRCode(request.OutputPath, 130, 130), position: new Point(1055, 1650), size: new Size(130, 130)),
                            };
                        }

                        using PrivateFontCollection pfs = new PrivateFontCollection();
                        // The font comes from a bundled file through PrivateFontCollection, so the
                        // text does not depend on fonts installed on the machine; Families[0] is
                        // the only family added.
                        pfs.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                        using Font font = new Font(pfs.Families[0], 28);

                        var texts = new List<(string text, PointF position, Font font, Brush brush)>();
                        // The selected pallet is dereferenced without a null check both here for
                        // the text colour and later for the background. With no selected pallet, a
                        // non-preview or preview run throws, and the catch turns that into a
                        // failed response.
                        var palleteSelected = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                        if (!request.IsPreview)
                        {
                            texts = new List<(string text, PointF position, Font font, Brush brush)>
                            {
                                (text: request.Text, position: new PointF(300, 1715), font: font, brush: string.IsNullOrEmpty(palleteSelected.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(palleteSelected.Foreground))),
                                (text: request.Text, position: new PointF(900, 1715), font: font, brush: string.IsNullOrEmpty(palleteSelected.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(palleteSelected.Foreground))),
                            };
                        }

                        List<(Bitmap bitmap, Point position, Size size)> stickers = new List<(Bitmap, Point, Size)> { };

                        // Only the first two selected stickers get a slot, one per strip; any
                        // further selections are ignored. Each 350×350 sticker at x 125 or 725 is
                        // centred on x 300 or 900, the same centres used by the text.
                        var projStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                        for (int i = 0; i < projStickers.Count; i++)
                        {
                            if (i == 0)
                            {
                                stickers.Add((bitmap: new Bitmap(projStickers[i].Sticker), position: new Point(125, 655), size: new Size(350, 350)));
                            }
                            if (i == 1)
                            {
                                stickers.Add((bitmap: new Bitmap(projStickers[i].Sticker), position: new Point(725, 655), size: new Size(350, 350)));
                            }
                        }

                        var themeSelected = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                        
                        using (Bitmap combinedImage = new Bitmap(1200, 1800))
                        using (Graphics graphics = Graphics.FromImage(combinedImage))
                        {
                            // Without a Background the sheet is left as a new Bitmap's initial
                            // pixels before the print and template are drawn on top.
                            if(!string.IsNullOrEmpty(palleteSelected.Background))
                            {
                                Color customColor = ColorTranslator.FromHtml(palleteSelected.Background);
                                graphics.Clear(customColor);
                            }

                            // The theme print is stretched to the full 1200×1800 whatever its own
                            // size, and it is drawn before the template so the template covers it.
                            if (!string.IsNullOrEmpty(themeSelected?.Print))
                            {
                                using (Bitmap printImage = new Bitmap(themeSelected.Print))
                                {
                                    graphics.DrawImage(printImage, 0, 0, 1200, 1800);
                                }
                            }

                            if(stream != null && stream.Length > 0)
                            {
                                using (Bitmap overlayImage = new Bitmap(stream))
                                {
                                    graphics.DrawImage(overlayImage, new Rectangle(new Point(0, 0), new Size(overlayImage.Width, overlayImage.Height)));
                                }
                            }

                            foreach (var logo in logos)
                            {
                                // Each overlay is drawn from a fresh copy, and the list's own
                                // bitmap is then disposed here rather than by the list.
                                using (Bitmap overlayImage = new Bitmap(logo.bitmap))
                                {
                                    graphics.DrawImage(overlayImage, new Rectangle(logo.position, logo.size));
                                }
                                logo.bitmap.Dispose();
                            }

                            foreach (var qrcode in qrcodes)
                            {
                                using (Bitmap overlayImage = new Bitmap(qrcode.bitmap))
                                {
                                    graphics.DrawImage(overlayImage, new Rectangle(qrcode.position, qrcode.size));
                                }
                                qrcode.bitmap.Dispose();
                            }

                            foreach (var sticker in stickers)
                            {
                                using (Bitmap overlayImage = new Bitmap(sticker.bitmap))
                                {
                                    graphics.DrawImage(overlayImage, new Rectangle(sticker.position, sticker.size));
                                }
                                sticker.bitmap.Dispose();
                            }

                            foreach (var item in texts)
                            {
                                // Text is centred on its position by moving the origin there and
                                // drawing at minus half the measured size. For example, a 200×40
                                // string at (300, 1715) gets its top-left corner at (200, 1695).
                                SizeF textSize = graphics.MeasureString(item.text, item.font);

                                graphics.TranslateTransform(item.position.X, item.position.Y);
                                graphics.DrawString(item.text, item.font, item.brush, new PointF(-textSize.Width / 2f, -textSize.Height / 2f));
                                // Resetting the transform keeps one text item's translation from
                                // shifting the next item.
                                graphics.ResetTransform();
                                // Only per-item SolidBrushes are disposed; the shared
                                // Brushes.Black instance must not be disposed.
                                if (item.brush != Brushes.Black) item.brush.Dispose();
                            }

                            logos.Clear();
                            qrcodes.Clear();
                            stickers.Clear();
                            captures.Clear();

                            return new ImageProcessResponse
                            {
                                Success = true,
                                Image = (Bitmap)combinedImage.Clone(),
                                QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                                Message = "Image processed successfully"
                            };
                        }
                    }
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
        /// <summary>
        /// Magazine fills the whole sheet with one photo, framed by a 5-pixel black border, and
        /// puts a single logo at the lower left, a QR code at the lower right and up to two 200×200
        /// stickers at mid-height.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Magazine(ImageProcessRequest request)
        {
            try
            {
                List<CapturedModel> captures = new List<CapturedModel>();
                // Unlike Bookmark, all captures are taken first and filtered only afterwards. If
                // there are captures but none is selected, the list ends up empty and captures[0]
                // throws, which produces a failed response.
                captures.AddRange(request.Captureds);

                if(captures.Count <= 0)
                {
                    // With no captures at all, the selected theme's Preview image stands in as the
                    // photo. If no theme is selected, FirstOrDefault returns null and the
                    // dereference throws into the catch.
                    captures.Add(new CapturedModel { IsSelected = true, IsPreview = true, Path = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected).Preview });
                }

                captures = captures.Where(x => x.IsSelected).ToList();

                List<(Bitmap bitmap, Point position, Size size)> pictures = new List<(Bitmap, Point, Size)>();
                using (Bitmap sourceImage = new Bitmap(captures[0].Path))
                using (Bitmap brightImage = AdjustBrightness(sourceImage, (int)MainViewModel.Instance.Brightness))
                {
                    // The brightness-adjusted image is copied because brightImage is disposed at
                    // the end of this block; the copy is disposed in the drawing loop below.
                    pictures.Add((bitmap: new Bitmap(brightImage), position: new Point(0, 0), size: new Size(1200, 1800)));
                }

                List<(Bitmap bitmap, Point position, Size size)> logos = new List<(Bitmap, Point, Size)> { };
                if (!request.IsPreview)
                {
                    logos = new List<(Bitmap, Point, Size)>
                    {
                        (bitmap: new Bitmap(MainViewModel.Instance.Logo), position: new Point(60, 1650), size: new Size(91, 91)),
                    };
                }

                List<(Bitmap bitmap, Point position, Size size)> qrcodes = new List<(Bitmap, Point, Size)> { };
                if (!request.IsPreview)
                {
                    qrcodes = new List<(Bitmap, Point, Size)>
                    {
                        (bitmap: GenerateQRCode(request.OutputPath, 130, 130), position: new Point(1045, 1638), size: new Size(130, 130)),
                    };
                }

                List<(Bitmap bitmap, Point position, Size size)> stickers = new List<(Bitmap, Point, Size)> { };
                var projStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                for (int i = 0; i < projStickers.Count; i++)
                {
                    if (i == 0)
                    {
                        // Stickers at x 30 and 976 with width 200 leave gaps of 30 and 24 pixels
                        // from the left and right edges of the 1200-wide sheet.
                        stickers.Add((bitmap: new Bitmap(projStickers[i].Sticker), position: new Point(30, 600), size: new Size(200, 200)));
                    }
                    if (i == 1)
                    {
                        stickers.Add((bitmap: new Bitmap(projStickers[i].Sticker), position: new Point(976, 600), size: new Size(200, 200)));
                    }
                }

                var themeSelected = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                        
                using (Bitmap combinedImage = new Bitmap(1200, 1800))
                using (Graphics graphics = Graphics.FromImage(combinedImage))
                {
                    foreach (var picture in pictures)
                    {
                        // The photo is scaled to the 1200 width and centre-cropped to 1200×1800,
                        // so a source with a different aspect ratio is trimmed rather than
                        // distorted, provided it is tall enough after scaling.
                        using (var scaled = ScaleByWidth(picture.bitmap, picture.size.Width))
                        using (var cropped = CropCenter(scaled, picture.size.Width, picture.size.Height))
                        {
                            cropped.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                            
                            var tarSize = new Size(picture.size.Width, picture.size.Height);
                            graphics.DrawImage(cropped, new Rectangle(picture.position, tarSize));

                            using (Pen pen = new Pen(Color.Black, 5))
                            {
                                // The border is centred on the sheet's edge, so about half of the
                                // 5-pixel line falls outside the bitmap and is clipped.
                                graphics.DrawRectangle(pen, new Rectangle(picture.position, tarSize));
                            }
                        }
                        picture.bitmap.Dispose();
                    }

                    // Unlike Bookmark, the theme print is drawn after the photo and so covers it
                    // wherever the print is opaque.
                    if (!string.IsNullOrEmpty(themeSelected?.Print))
                    {
                        using (Bitmap printImage = new Bitmap(themeSelected.Print))
                        {
                            graphics.DrawImage(printImage, 0, 0, 1200, 1800);
                        }
                    }

                    foreach (var logo in logos)
                    {
                        using (Bitmap overlayImage = new Bitmap(logo.bitmap))
                        {
                            graphics.DrawImage(overlayImage, new Rectangle(logo.position, logo.size));
                        }
                        logo.bitmap.Dispose();
                    }

                    foreach (var qrcode in qrcodes)
                    {
                        using (Bitmap overlayImage = new Bitmap(qrcode.bitmap))
                        {
                            graphics.DrawImage(overlayImage, new Rectangle(qrcode.position, qrcode.size));
                        }
                        qrcode.bitmap.Dispose();
                    }

                    foreach (var sticker in stickers)
                    {
                        using (Bitmap overlayImage = new Bitmap(sticker.bitmap))
                        {
                            graphics.DrawImage(overlayImage, new Rectangle(sticker.position, sticker.size));
                        }
                        sticker.bitmap.Dispose();
                    }

                    pictures.Clear();
                    logos.Clear();
                    qrcodes.Clear();
                    stickers.Clear();
                    captures.Clear();

                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)combinedImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception ex)
            {
                // No QR is set here, so a failed response carries neither an image nor a QR code.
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
