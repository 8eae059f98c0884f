/*
 * Builds a 1200x1800 card image from three captured photos, an SVG template and the user's menu
 * choices. Each photo is resized, center-cropped and brightness-adjusted, turned into base64 and
 * placed in the template. SkiaSharp renders the template to PNG. System.Drawing then layers it
 * over the palette color and theme print, with logos, QR codes, stickers and text on top. Preview
 * requests skip the logos, QR codes and text but still get stickers. Any exception comes back as a
 * failed response rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SelfUI.Models;
using SelfUI.ViewModel;
using SkiaSharp;
using Svg.Skia;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Returns a response carrying a new bitmap that the caller owns. Every intermediate
        /// bitmap, stream and surface is disposed before the method returns.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Lovecard(ImageProcessRequest request)
        {
            // Any failure inside lands in the catch below and becomes Success = false with the
            // exception text. This includes a missing photo, template, font or sticker file, or a
            // bad color string.
            try
            {
                // Path.Combine starts from a rooted "\Resources" segment, so its result is
                // appended to the assembly folder by string concatenation. The result is a file
                // prefix, and a slot number plus ".jpg" is added to it later.
                var capturedPath = $"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}{Path.Combine($"\\Resources", "Images", "General", "captured_")}";

                // Only selected captures are kept, in the order the request lists them.
                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));


                // Pads the list up to three with default photos numbered from the next free slot.
                // For example, one selected capture yields captured_2.jpg and captured_3.jpg, and
                // none yields captured_1 to captured_3. Three or more selected add nothing, and
                // any beyond the third are never read.
                var i = captureds.Count + 1;
                while (captureds.Count < 3)
                {
                    var path = $"{capturedPath}{i}.jpg";
                    captureds.Add(new CapturedModel() { IsSelected = true, IsPreview = true, Path = path });
                    i++;
                }


                // Padded entries are created with IsSelected = true, so this filter keeps every
                // entry and keeps their order.
                captureds = captureds.Where(c => c.IsSelected).ToList();

                string captured1, captured2, captured3;

                // Slot one is the small square photo, 480 wide and cropped to 480x480. The
                // brightness setting is truncated to int before use.
                using (Bitmap originalImage = new Bitmap(captureds[0].Path))
                using (Bitmap scaledImage = ScaleByWidth(originalImage, 480))
                using (Bitmap result = CropCenter(scaledImage, 480, 480))
                using (Bitmap modifiedImage = AdjustBrightness(result, (int)MainViewModel.Instance.Brightness))
                {
                    modifiedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    captured1 = ConvertBitmapToBase64(modifiedImage);
                }

                // Slot two is the large photo, scaled to 1125 wide and cropped to 1125x1005.
                using (Bitmap originalImage = new Bitmap(captureds[1].Path))
                using (Bitmap scaledImage = ScaleByWidth(originalImage, 1125))
                using (Bitmap result = CropCenter(scaledImage, 1125, 1005))
                using (Bitmap modifiedImage = AdjustBrightness(result, (int)MainViewModel.Instance.Brightness))
                {
                    modifiedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    captured2 = ConvertBitmapToBase64(modifiedImage);
                }

                // Slot three uses the same 480x480 treatment as slot one.
                using (Bitmap originalImage = new Bitmap(captureds[2].Path))
                using (Bitmap scaledImage = ScaleByWidth(originalImage, 480))
                using (Bitmap result = CropCenter(scaledImage, 480, 480))
                using (Bitmap modifiedImage = AdjustBrightness(result, (int)MainViewModel.Instance.Brightness))
                {
                    modifiedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    captured3 = ConvertBitmapToBase64(modifiedImage);
                }

                var schemaPath = Path.Combine($"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}", "Resources", "Images", "Lovecard", "Svg", "schema.svg");


                // Each Replace swaps every occurrence of its placeholder for a data URI. A
                // template without a placeholder simply leaves that photo out.
                var svgContent = File.ReadAllText(schemaPath, Encoding.UTF8);
                svgContent = svgContent.Replace("{#captured1}", $"data:image/png;base64,{captured1}");
                svgContent = svgContent.Replace("{#captured2}", $"data:image/png;base64,{captured2}");
                svgContent = svgContent.Replace("{#captured3}", $"data:image/png;base64,{captured3}");

                // The SVG text is written into a memory stream because the loader reads from a
                // stream. Flush pushes the buffered text into the stream, and the rewind makes
                // Load start at byte zero. Without either step the loader would see empty or
                // partial input.
                var svg = new SKSvg();
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(svgContent);
                    writer.Flush();
                    stream.Position = 0;

                    svg.Load(stream);
                }

                // The raster size comes from the picture's cull rectangle, truncated to whole
                // pixels.
                var cullRect = svg.Picture.CullRect;
                var imageSize = new SKSize(cullRect.Width, cullRect.Height);
                var imageInfo = new SKImageInfo
                {
                    Width = (int)imageSize.Width,
                    Height = (int)imageSize.Height,
                    ColorType = SKColorType.Bgra8888,
                    AlphaType = SKAlphaType.Premul
                };

                using (SKSurface surface = SKSurface.Create(imageInfo))
                {
                    SKCanvas canvas = surface.Canvas;
                    // Clearing to transparent leaves areas the SVG does not paint see-through, so
                    // the background and theme drawn first stay visible.
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(svg.Picture, null);

                    using (var pngStream = new MemoryStream())
                    {
                        using var image = surface.Snapshot();
                        using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            data.SaveTo(pngStream);
                        }
                        // Rewound so the Bitmap constructor below reads the PNG from its start.
                        pngStream.Position = 0;

                        // Layers come in pairs whose x positions differ by 600 px, one on each
                        // half of the 1200-wide canvas. For example, logos sit at x = 40 and 640,
                        // and QR codes at 455 and 1055.
                        var logos = new List<(Bitmap imagem, Point localizacao, System.Drawing.Size size)>();
                        if (!request.IsPreview)
                        {
                            logos = new List<(Bitmap imagem, Point localizacao, System.Drawing.Size size)>
                        {
                            (new Bitmap(MainViewModel.Instance.Logo), new Point(40, 1670), new System.Drawing.Size(90, 90)),
                            (new Bitmap(MainViewModel.Instance.Logo), new Point(640, 1670), new System.Drawing.Size(90, 90)),
                        };  
                        }

                        var qrCodes = new List<(Bitmap qrCode, Point localizacao, System.Drawing.Size size)>();
                        if(!request.IsPreview)
                        {
                            qrCodes = new List<(Bitmap qrCode, Point localizacao, System.Drawing.Size size)>
                        {
                            (GenerateQRCode(request.OutputPath, 130, 130), new Point(455, 1650), new System.Drawing.Size(130, 130)),
                            (GenerateQRCode(request.OutputPath, 130, 130), new Point(1055, 1650), new System.Drawing.Size(130, 130)),
                        };
                        }
                    

                        // The font is loaded from a bundled file, and the first family in the
                        // collection is used at 28 points.
                        using var privateFontCollection = new System.Drawing.Text.PrivateFontCollection();
                        privateFontCollection.AddFontFile(Path.Combine($"{Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)}", "Resources", "Fonts", "Ubuntu-Regular.ttf"));

                        using var fonte = new Font(privateFontCollection.Families[0], 28f);

                        var textos = new List<(string texto, PointF localizacao, Font fonte, Brush cor)>();
                        // With no selected palette the text is black and the background is not
                        // set.
                        var pallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                        if (!request.IsPreview)
                        {
                            // Each entry gets its own brush: the shared black brush when the
                            // palette has no foreground, otherwise a new SolidBrush parsed from
                            // the HTML color string.
                            textos = new List<(string texto, PointF localizacao, Font fonte, Brush cor)>
                        {
                            (request.Text, new PointF(304f, 1725f), fonte, string.IsNullOrEmpty(pallet?.Foreground)? Brushes.Black: new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                            (request.Text, new PointF(900f, 1725f), fonte, string.IsNullOrEmpty(pallet?.Foreground)? Brushes.Black: new SolidBrush(ColorTranslator.FromHtml(pallet.Foreground))),
                        };
                        }

                        var stickers = new List<(Bitmap sticker, Point localizacao, System.Drawing.Size size)>();
                        // Selected stickers map to fixed slots by position in the list. The first
                        // is drawn twice at the top, the second once at (505, 605) and the third
                        // twice at y = 1280. A fourth or later sticker is ignored.
                        var stickerSelecteds = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                        for (int index = 0; index < stickerSelecteds.Count; index++)
                        {
                            if (index == 0)
                            {
                                stickers.Add((new Bitmap(stickerSelecteds[index].Sticker), new Point(385, 30), new System.Drawing.Size(190,190)));
                                stickers.Add((new Bitmap(stickerSelecteds[index].Sticker), new Point(985, 30), new System.Drawing.Size(190, 190)));
                            }

                            if (index == 1)
                            {
                                stickers.Add((new Bitmap(stickerSelecteds[index].Sticker), new Point(505, 605), new System.Drawing.Size(190, 190)));

                            }

                            if (index == 2)
                            {
                                stickers.Add((new Bitmap(stickerSelecteds[index].Sticker), new Point(65, 1280), new System.Drawing.Size(190, 190)));
                                stickers.Add((new Bitmap(stickerSelecteds[index].Sticker), new Point(665, 1280), new System.Drawing.Size(190, 190)));

                            }
                        }
                        var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

                        // The output size is fixed at 1200x1800 whatever size the SVG rendered to.
                        using (var finalImage = new Bitmap(1200, 1800))
                        {
                            using (var graphics = Graphics.FromImage(finalImage))
                            {
                                // Draw order sets stacking: palette color, then the theme print
                                // stretched to the full canvas, then the SVG, logos, QR codes,
                                // stickers and text. Each later layer covers the earlier ones.
                                if(!string.IsNullOrEmpty(pallet?.Background))
                                {
                                    var color = ColorTranslator.FromHtml(pallet.Background);
                                    graphics.Clear(color);
                                }

                                if(!string.IsNullOrEmpty(theme?.Print))
                                {
                                    using (var background = new Bitmap(theme.Print))
                                    {
                                        graphics.DrawImage(background, 0, 0, 1200, 1800);
                                    }
                                }
                           

                                if (pngStream != null && pngStream.Length > 0)
                                {
                                    using (var svgImage = new Bitmap(pngStream))
                                    {
                                        // The SVG render is drawn at its own pixel size from the
                                        // top-left corner, not scaled to the canvas.
                                        graphics.DrawImage(svgImage, new System.Drawing.Rectangle(new Point(0, 0), new System.Drawing.Size(svgImage.Width, svgImage.Height)));
                                    }
                                }


                                // A copy is drawn and then the source bitmap is disposed, so each
                                // logo, QR code and sticker is released once it is used.
                                foreach (var (imagem, localizacao, size) in logos)
                                {
                                    using (var imgToDraw = new Bitmap(imagem))
                                        graphics.DrawImage(imgToDraw, new System.Drawing.Rectangle(localizacao, size));
                                   
                                    imagem.Dispose();
                                }

                                foreach (var (qrCode, localizacao, size) in qrCodes)
                                {
                                    using (var imgToDraw = new Bitmap(qrCode))
                                        graphics.DrawImage(imgToDraw, new System.Drawing.Rectangle(localizacao, size));

                                    qrCode.Dispose();
                                }

                                foreach (var (sticker, localizacao, size) in stickers)
                                {
                                    using (var imgToDraw = new Bitmap(sticker))
                                        graphics.DrawImage(imgToDraw, new System.Drawing.Rectangle(localizacao, size));

                                    sticker.Dispose();
                                }

                                // Centers the text on its anchor point. The origin moves to the
                                // anchor and the string is drawn back by half its measured size.
                                // For example, text measuring 200x40 at (304, 1725) starts at
                                // (204, 1705).
                                foreach (var (texto, localizacao, fonteTexto, cor) in textos)
                                {
                                    var textSize = graphics.MeasureString(texto, fonteTexto);

                                    graphics.TranslateTransform(localizacao.X, localizacao.Y);
                                    graphics.DrawString(texto, fonteTexto, cor, new PointF(-textSize.Width / 2, -textSize.Height / 2));
                                    // The static black brush is shared and must not be disposed;
                                    // only brushes created above are.
                                    if (cor != Brushes.Black) cor.Dispose();

                                    // Resetting keeps the next entry's translation from adding to
                                    // this one.
                                    graphics.ResetTransform();
                                }
                            }

                            logos.Clear();
                            qrCodes.Clear();
                            stickers.Clear();
                            captureds.Clear();

                            // The result is cloned because finalImage is disposed when its using
                            // block ends. The QR for the response is generated separately from the
                            // ones drawn on the card and is null in preview.
                            return new ImageProcessResponse
                            {
                                Success = true,
                                Image = (Bitmap)finalImage.Clone(),
                                QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                                Message = "Image processed successfully"
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure no image is returned and QR is left unset.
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
