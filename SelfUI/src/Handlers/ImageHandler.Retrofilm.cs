/*
 * Composes a 1200 by 1800 print from six photos laid out as two identical columns of three
 * 470-pixel squares, drawn over a palette background and theme images. Missing photos are filled
 * with numbered placeholder files, then every visual element is collected as a tuple of bitmap or
 * text, location and size. All elements are then painted in a fixed order onto one Graphics, and
 * each source bitmap is disposed once it has been drawn. Logos, QR codes and caption text are
 * added only when the request is not a preview, and preview photos stay in color. Any exception is
 * turned into a failed response instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Text;
using System.Linq;
using System.Reflection;
using SelfUI.Models;
using SelfUI.ViewModel;
using System.Drawing.Imaging;
using MethodDecorator.Fody.Interfaces;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Returns a clone of the composed bitmap plus a separate QR image on success; a missing
        /// image file, an unreadable font or a bad color string ends in Success false with the
        /// exception message.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Retrofilm(ImageProcessRequest request)
        {
            try
            {
                // The path ends in the prefix "captured_", so appending a number and ".jpg" gives
                // a placeholder file name.
                string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                List<CapturedModel> captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Numbering continues after the selected photos, so two selected photos add
                // captured_3.jpg through captured_6.jpg, one for each empty slot.
                int i = captureds.Count + 1;
                while (captureds.Count < 6)
                {
                    string placeholderPath = $"{path}{i}.jpg";
                    captureds.Add(new CapturedModel { IsSelected = true, IsPreview = true, Path = placeholderPath });
                    i++;
                }
                // Placeholders are marked selected, so this filter keeps them; if more than six
                // photos were selected, only the first six are placed below.
                captureds = captureds.Where(c => c.IsSelected).ToList();
                var photos = new List<(Bitmap Image, Point Location, Size Size)>();
                // The kept bitmap is a separate copy or grayscale result, because bmpTemp is
                // disposed when its using block ends.
                using (var bmpTemp = new Bitmap(captureds[0].Path))
                {
                    // A preview keeps an unaltered color copy; the final print passes the photo
                    // through MakeGrayScale.
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    photos.Add((photo, new Point(95, 105), new Size(470, 470)));
                }

                using (var bmpTemp = new Bitmap(captureds[1].Path))
                {
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    photos.Add((photo, new Point(95, 665), new Size(470, 470)));
                }

                using (var bmpTemp = new Bitmap(captureds[2].Path))
                {
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    photos.Add((photo, new Point(95, 1225), new Size(470, 470)));
                }

                using (var bmpTemp = new Bitmap(captureds[3].Path))
                {
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    // The second column repeats the first column's rows with x shifted by 600,
                    // which is half the canvas width.
                    photos.Add((photo, new Point(695, 105), new Size(470, 470)));
                }

                using (var bmpTemp = new Bitmap(captureds[4].Path))
                {
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    photos.Add((photo, new Point(695, 665), new Size(470, 470)));
                }

                using (var bmpTemp = new Bitmap(captureds[5].Path))
                {
                    var photo = request.IsPreview ? new Bitmap(bmpTemp) : MakeGrayScale(bmpTemp);
                    photos.Add((photo, new Point(695, 1225), new Size(470, 470)));
                }

                var logo = new List<(Bitmap Image, Point Location, Size Size)>();
                // Logos, like the QR codes and text below, stay empty lists in preview mode, so
                // their drawing loops do nothing.
                if (!request.IsPreview)
                {
                    logo = new List<(Bitmap Image, Point Location, Size Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(13, 1620), new Size(75, 75)),
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(613, 1620), new Size(75, 75))
                    };
                }
                var qr = new List<(Bitmap Image, Point Location, Size Size)>();
                if (!request.IsPreview)
                {
                    // Both copies encode the output path and sit at the top-left corner of each
                    // half of the canvas.
                    qr = new List<(Bitmap Image, Point Location, Size Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(0, 0), new Size(110,110)),
                        (GenerateQRCode(request.OutputPath, 110, 110), new Point(600, 0), new Size(110,110))
                    };
                }

                // Using declarations keep the font collection and font alive until the method
                // returns, which is after the text has been drawn.
                using var fontCollection = new PrivateFontCollection();
                fontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using var font = new Font(fontCollection.Families[0], 28);

                var texts = new List<(string Text, PointF Location, Font Font, Brush Brush)>();
                // pallete is null when no palette is selected; the ?. checks then fall back to
                // black text and an uncleared background.
                var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                {
                    // Each tuple gets its own SolidBrush so the text loop can dispose each brush
                    // once after drawing it.
                    texts = new List<(string Text, PointF Location, Font Font, Brush Brush)>
                    {
                        (request.Text, new PointF(57, 1430), font, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground))),
                        (request.Text, new PointF(648, 1430), font, string.IsNullOrEmpty(pallete?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
                    };
                }


                var stickers = new List<(Bitmap Image, Point Location, Size Size)>();
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
                // Only the first three selected stickers are placed; the index picks the row (y
                // 55, 610 or 1200), and each sticker is mirrored at x 395 and x 995.
                for (int r = 0; r < selectedStickers.Count; r++)
                {
                    if (r == 0)
                    {
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(395, 55), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(995, 55), new Size(190, 190)));
                    }

                    if (r == 1)
                    {
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(395, 610), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(995, 610), new Size(190, 190)));
                    }

                    if (r == 2)
                    {
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(395, 1200), new Size(190, 190)));
                        stickers.Add((new Bitmap(selectedStickers[r].Sticker), new Point(995, 1200), new Size(190, 190)));
                    }
                }

                // The layer comes from the first theme that has one, whether or not it is
                // selected, while the print image comes from the selected theme.
                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => !string.IsNullOrEmpty(f.Layer));
                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (var outputImage = new Bitmap(1200, 1800))
                {
                    using (var graphics = Graphics.FromImage(outputImage))
                    {
                        // Without a palette background the canvas keeps the new bitmap's initial
                        // transparent pixels.
                        if (!string.IsNullOrEmpty(pallete?.Background))
                        {
                            var backgroundColor = ColorTranslator.FromHtml(pallete.Background);
                            graphics.Clear(backgroundColor);
                        }

                        // Drawing order is background, print, layer, photos, logos, QR codes,
                        // stickers, then text, so each later element covers the earlier ones where
                        // they overlap.
                        if (!string.IsNullOrEmpty(selectedTheme?.Print))
                        {
                            using (var foregroundImage = new Bitmap(selectedTheme?.Print))
                            {
                                graphics.DrawImage(foregroundImage, 0, 0, 1200, 1800);
                            }
                        }

                        // If no theme has a layer, theme is null here and no layer is drawn.
                        if (theme != null)
                        {
                            using (var foregroundImage = new Bitmap(theme.Layer))
                            {
                                graphics.DrawImage(foregroundImage, 0, 0, 1200, 1800);
                            }
                        }
                        foreach (var (image, location, size) in photos)
                        {
                            // Scaling to the slot width and then cropping the center to the slot
                            // size lets a non-square photo fill the 470 by 470 square.
                            var scaledImage = ScaleByWidth(image, size.Width);
                            using (var cropped = CropCenter(scaledImage, size.Width, size.Height))
                            {
                                cropped.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                graphics.DrawImage(cropped, new Rectangle(location, new Size(size.Height, size.Width)));

                                using (var pen = new Pen(Color.Black, 2))
                                {
                                    // A 2-pixel black border is drawn over the same rectangle the
                                    // photo fills.
                                    graphics.DrawRectangle(pen, new Rectangle(location, new Size(size.Height, size.Width)));
                                }
                            }
                            // The photo bitmap from the list is released as soon as it has been
                            // drawn.
                            image.Dispose();
                        }

                        foreach (var (image, location, size) in logo)
                        {
                            using (var logoBitmap = new Bitmap(image))
                            {
                                // The rotation is applied to a copy, so the bitmap in the list is
                                // never changed; the turned image is fitted into the 75 by 75
                                // square.
                                logoBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                graphics.DrawImage(logoBitmap, new Rectangle(location, size));
                            }
                            image.Dispose();
                        }

                        foreach (var (image, location, size) in qr)
                        {
                            using (var qrCodeBitmap = new Bitmap(image))
                            {
                                graphics.DrawImage(qrCodeBitmap, new Rectangle(location, size));
                            }
                            image.Dispose();
                        }

                        foreach (var (image, location, size) in stickers)
                        {
                            using (var stickerBitmap = new Bitmap(image))
                            {
                                stickerBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                graphics.DrawImage(stickerBitmap, new Rectangle(location, size));
                            }
                            image.Dispose();
                        }

                        foreach (var (Text, Location, Font, Brush) in texts)
                        {
                            // The measured size is used to center the string on its anchor point
                            // after rotation.
                            SizeF size = graphics.MeasureString(Text, Font);

                            // The origin moves to the anchor and the axes turn 270 degrees, so the
                            // text reads from bottom to top; offsetting by half the width and half
                            // the height centers it on Location.
                            graphics.TranslateTransform(Location.X, Location.Y);
                            graphics.RotateTransform(270);
                            graphics.DrawString(Text, Font, Brush, new PointF(-(size.Width / 2), -(size.Height / 2)));
                            // Brushes.Black is a shared system brush and must not be disposed; any
                            // other brush here was created only for this tuple.
                            if (Brush != Brushes.Black) Brush.Dispose();
                            // The transform is reset so that the next string's translation and
                            // rotation do not add to this one.
                            graphics.ResetTransform();
                        }
                    }

                    // The bitmaps in these lists were already disposed in the drawing loops;
                    // clearing only drops the references.
                    photos.Clear();
                    logo.Clear();
                    qr.Clear();
                    stickers.Clear();
                    captureds.Clear();

                    // A clone is returned because outputImage is disposed when its using block
                    // ends; the returned QR is a separate 130-pixel code and is null for previews.
                    return new ImageProcessResponse()
                    {
                        Success = true,
                        Image = (Bitmap)outputImage.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (Exception exception)
            {
                // Any exception from loading files, parsing colors or drawing lands here, and no
                // image is returned.
                return new ImageProcessResponse()
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + exception.Message
                };
            }
        }
    }
}
