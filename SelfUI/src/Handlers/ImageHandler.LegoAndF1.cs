/*
 * Builds a 1200x1800 print from three photos; Lego and F1 run the same steps with the same layout
 * and return the same kind of response. Each takes the selected captures and pads them to three
 * with the general captured_N.jpg templates. It brightens copies of the photos using the shared
 * MainViewModel brightness and collects every overlay as a bitmap with a position and size. The
 * canvas is then painted in a fixed order (theme print, framed photos, logo, QR, stickers,
 * caption), so later layers cover earlier ones. Preview requests leave out the logo, QR and
 * caption, and any exception becomes a failed response instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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
        /// Composes the print for a request; every overlay list must be filled before the canvas
        /// block draws them, which is why all loading happens first.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Lego(ImageProcessRequest request)
        {
            try
            {
                // Relative Template location
                var templatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Images", "General", "captured_");

                // Selected captures come first, in request order; if more than three are selected,
                // only the first three reach the canvas.
                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));
                // Padding numbers continue after the real photos: with one selected capture
                // nextNumber starts at 2 and the loop adds captured_2.jpg and captured_3.jpg; with
                // none it adds captured_1 to captured_3.
                var nextNumber = captureds.Count + 1;

                while (captureds.Count < 3)
                {
                    // templatePath ends in the captured_ prefix with no separator or extension, so
                    // the number and .jpg are appended straight to it.
                    var path = $"{templatePath}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = path
                    });
                    nextNumber++;
                }

                captureds = captureds
                    .Where(c => c.IsSelected)
                    .ToList();

                // Each photo is loaded, passed through AdjustBrightness with the view model's
                // Brightness cast to int (fractions truncated), and copied with new Bitmap(...) so
                // the copy outlives the using blocks that dispose the source and adjusted images.
                // Slots are 540x540 at x 30, stacked at y 30, 580 and 1130, leaving 10 pixels
                // between them and ending at y 1670.
                List<(Bitmap Image, Point Position, Size Size)> photoBitmapsToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                using (var firstSource = new Bitmap(captureds[0].Path))
                using (var firstImage = AdjustBrightness(firstSource,
                    (int)MainViewModel.Instance.Brightness))
                {
                    using (var secondSource = new Bitmap(captureds[1].Path))
                    using (var secondImage = AdjustBrightness(secondSource,
                        (int)MainViewModel.Instance.Brightness))
                    {
                        using (var thirdSource = new Bitmap(captureds[2].Path))
                        using (var thirdImage = AdjustBrightness(thirdSource,
                            (int)MainViewModel.Instance.Brightness))
                        {
                            photoBitmapsToOverlay.Add((new Bitmap(firstImage), new Point(30, 30), new Size(540, 540)));
                            photoBitmapsToOverlay.Add((new Bitmap(secondImage), new Point(30, 580), new Size(540, 540)));
                            photoBitmapsToOverlay.Add((new Bitmap(thirdImage), new Point(30, 1130), new Size(540, 540)));
                        }
                    }
                }

                List<(Bitmap Image, Point Position, Size Size)> logoToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // The logo sits under the photo column at (30,1690) and is squeezed to 90x90
                // whatever its own size; preview renders skip it.
                if (!request.IsPreview)
                    logoToOverlay = new List<(Bitmap Image, Point Position, Size Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };

                List<(Bitmap Image, Point Position, Size Size)> qrToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // This 110x110 QR is the one drawn on the canvas; the response carries a separate
                // 130x130 code made from the same OutputPath.
                if (!request.IsPreview)
                    qrToOverlay = new List<(Bitmap Image, Point Position, Size Size)>
                    {
                    (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };

                // The font file is read from Resources/Fonts next to the assembly, and a missing
                // file throws here and ends in the failure response. The collection and the
                // 28-point font are both disposed when the method returns, after all drawing.
                using var privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Fonts","Ubuntu-Regular.ttf"));

                using var font = new Font(privateFontCollection.Families[0], 28);

                var textsToOverlay = new List<(string Content, PointF Position, Font Font, System.Drawing.Brush Brush)>();
                // The caption colour comes from the first selected pallet's Foreground as an HTML
                // colour string; with no selected pallet or an empty value it falls back to the
                // shared Brushes.Black. A colour that FromHtml cannot parse throws and fails the
                // whole render.
                var selectedPallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                    textsToOverlay = new List<(string Content, PointF Position, Font Font, System.Drawing.Brush Brush)>
                    {
                    (request.Text, new PointF(300, 1730), font,
                        string.IsNullOrEmpty(selectedPallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(selectedPallet.Foreground)))
                    };

                var otherBitmapsToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // Only the first three selected stickers get a slot, and any further ones are
                // ignored. Each slot is 190x190, and they alternate sides: (15,365) over the left
                // edge of the first photo, (395,915) over the right edge of the second, and
                // (15,1465) over the left edge of the third.
                var selectedStickers = request.SelectedMenu.Stickers.Where(f=> f.IsSelected).ToList();
                for (var i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));

                    if (i == 1)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));

                    if (i == 2)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (var newCanvasBitmap = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(newCanvasBitmap))
                    {
                        // With no selected theme or an empty Print path nothing is drawn here and
                        // the canvas keeps the new bitmap's initial pixels; otherwise the print is
                        // stretched to the full 1200x1800 as the background.
                        if (!string.IsNullOrEmpty(selectedTheme?.Print))
                        {
                            using (var print = new Bitmap(selectedTheme.Print))
                            {
                                g.DrawImage(print, 0, 0, 1200, 1800);
                            }
                        }
                        foreach (var overlay in photoBitmapsToOverlay)
                        {
                            // ScaleByWidth gets the slot width of 540, and its result goes to
                            // CropCenter with the slot's 540x540 size; the crop is then drawn into
                            // the slot and outlined with a 2-pixel black pen.
                            using var scaledBitmap = ScaleByWidth(overlay.Image, overlay.Size.Width);
                            using (var croppedBitmap = CropCenter(scaledBitmap, overlay.Size.Width, overlay.Size.Height))
                            {
                                croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedBitmap, new Rectangle(overlay.Position, overlay.Size));
                                using (var pen = new Pen(Color.Black, 2))
                                {
                                    g.DrawRectangle(pen, new Rectangle(overlay.Position, overlay.Size));
                                }
                            }
                            // The copy made while loading belongs to this list and is released as
                            // soon as it has been drawn.
                            overlay.Image.Dispose();
                        }
                        // The logo, QR and stickers are each copied again, drawn into their
                        // rectangles and then disposed, so no overlay bitmap stays alive after the
                        // canvas block.
                        foreach (var overlay in logoToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var overlay in qrToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        // Stickers are drawn after the photos, so they overlap the photo frames
                        // instead of being hidden by them.
                        foreach (var overlay in otherBitmapsToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var textOverlay in textsToOverlay)
                        {
                            // The stored position is the text's centre: a caption measuring 200x40
                            // centred on (300,1730) is drawn from (200,1710). An x of 300 is the
                            // middle of the 30 to 570 photo column.
                            var textSize = g.MeasureString(textOverlay.Content, textOverlay.Font);
                            var textPosition = new PointF(textOverlay.Position.X - textSize.Width / 2, textOverlay.Position.Y - textSize.Height / 2);
                            g.DrawString(textOverlay.Content, textOverlay.Font, textOverlay.Brush, textPosition);
                            // Brushes.Black is a shared system brush and must not be disposed;
                            // only a SolidBrush built from the pallet colour is released.
                            if (textOverlay.Brush != Brushes.Black) textOverlay.Brush.Dispose();
                        }
                    }

                    photoBitmapsToOverlay.Clear();
                    logoToOverlay.Clear();
                    qrToOverlay.Clear();
                    otherBitmapsToOverlay.Clear();
                    captureds.Clear();

                    // The canvas is cloned because the enclosing using block disposes the original
                    // as soon as the return leaves it.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)newCanvasBitmap.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (System.Exception m)
            {
                // Any exception from file loading, colour parsing or drawing ends here; the
                // message carries the exception text and QR is left unset.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + m.Message
                };
            }
        }

        /// <summary>
        /// Produces the same layout as Lego, step for step, with the same template padding, slot
        /// positions, overlay order and preview rules; a layout change made to one method is not
        /// reflected in the other.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse F1(ImageProcessRequest request)
        {
            try
            {
                // Relative Template location
                var templatePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Images", "General", "captured_");

                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected));
                // With two selected captures nextNumber starts at 3 and the loop adds only
                // captured_3.jpg.
                var nextNumber = captureds.Count + 1;

                while (captureds.Count < 3)
                {
                    var path = $"{templatePath}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = path
                    });
                    nextNumber++;
                }

                captureds = captureds
                    .Where(c => c.IsSelected)
                    .ToList();

                List<(Bitmap Image, Point Position, Size Size)> photoBitmapsToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // Indexes 0 to 2 exist here because the padding loop leaves at least three
                // entries. Each copy made below survives the disposal of its source and brightened
                // images.
                using (var firstSource = new Bitmap(captureds[0].Path))
                using (var firstImage = AdjustBrightness(firstSource,
                    (int)MainViewModel.Instance.Brightness))
                {
                    using (var secondSource = new Bitmap(captureds[1].Path))
                    using (var secondImage = AdjustBrightness(secondSource,
                        (int)MainViewModel.Instance.Brightness))
                    {
                        using (var thirdSource = new Bitmap(captureds[2].Path))
                        using (var thirdImage = AdjustBrightness(thirdSource,
                            (int)MainViewModel.Instance.Brightness))
                        {
                            photoBitmapsToOverlay.Add((new Bitmap(firstImage), new Point(30, 30), new Size(540, 540)));
                            photoBitmapsToOverlay.Add((new Bitmap(secondImage), new Point(30, 580), new Size(540, 540)));
                            photoBitmapsToOverlay.Add((new Bitmap(thirdImage), new Point(30, 1130), new Size(540, 540)));
                        }
                    }
                }

                List<(Bitmap Image, Point Position, Size Size)> logoToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // Preview renders get no logo, QR or caption, so these lists stay empty and their
                // draw loops do nothing.
                if (!request.IsPreview)
                    logoToOverlay = new List<(Bitmap Image, Point Position, Size Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90))
                    };

                List<(Bitmap Image, Point Position, Size Size)> qrToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                if (!request.IsPreview)
                    qrToOverlay = new List<(Bitmap Image, Point Position, Size Size)>
                    {
                    (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110))
                    };

                using var privateFontCollection = new PrivateFontCollection();
                privateFontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Resources", "Fonts","Ubuntu-Regular.ttf"));

                using var font = new Font(privateFontCollection.Families[0], 28);

                var textsToOverlay = new List<(string Content, PointF Position, Font Font, System.Drawing.Brush Brush)>();
                // Without a selected pallet or Foreground value the caption falls back to
                // Brushes.Black; an invalid colour string throws and fails the render.
                var selectedPallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
                if (!request.IsPreview)
                    textsToOverlay = new List<(string Content, PointF Position, Font Font, System.Drawing.Brush Brush)>
                    {
                    (request.Text, new PointF(300, 1730), font,
                        string.IsNullOrEmpty(selectedPallet?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(selectedPallet.Foreground)))
                    };

                var otherBitmapsToOverlay = new List<(Bitmap Image, Point Position, Size Size)>();
                // Stickers beyond the third selected one get no slot and are not drawn.
                var selectedStickers = request.SelectedMenu.Stickers.Where(f=> f.IsSelected).ToList();
                for (var i = 0; i < selectedStickers.Count; i++)
                {
                    if (i == 0)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));

                    if (i == 1)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(395, 915), new Size(190, 190)));

                    if (i == 2)
                        otherBitmapsToOverlay.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);
                using (var newCanvasBitmap = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(newCanvasBitmap))
                    {
                        // The theme print is the bottom layer, stretched to 1200x1800; without
                        // one, the photos are drawn onto the bare canvas.
                        if (!string.IsNullOrEmpty(selectedTheme?.Print))
                        {
                            using (var print = new Bitmap(selectedTheme.Print))
                            {
                                g.DrawImage(print, 0, 0, 1200, 1800);
                            }
                        }
                        foreach (var overlay in photoBitmapsToOverlay)
                        {
                            // The slot's 540 width drives the scaling, and the crop is then cut to
                            // the 540x540 slot before it is drawn and framed.
                            using var scaledBitmap = ScaleByWidth(overlay.Image, overlay.Size.Width);
                            using (var croppedBitmap = CropCenter(scaledBitmap, overlay.Size.Width, overlay.Size.Height))
                            {
                                croppedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedBitmap, new Rectangle(overlay.Position, overlay.Size));
                                using (var pen = new Pen(Color.Black, 2))
                                {
                                    g.DrawRectangle(pen, new Rectangle(overlay.Position, overlay.Size));
                                }
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var overlay in logoToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var overlay in qrToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var overlay in otherBitmapsToOverlay)
                        {
                            using (var bitmap = new Bitmap(overlay.Image))
                            {
                                g.DrawImage(bitmap, new Rectangle(overlay.Position, overlay.Size));
                            }
                            overlay.Image.Dispose();
                        }
                        foreach (var textOverlay in textsToOverlay)
                        {
                            // Centring works as in Lego: a caption measuring 120x30 starts at
                            // (240,1715).
                            var textSize = g.MeasureString(textOverlay.Content, textOverlay.Font);
                            var textPosition = new PointF(textOverlay.Position.X - textSize.Width / 2, textOverlay.Position.Y - textSize.Height / 2);
                            g.DrawString(textOverlay.Content, textOverlay.Font, textOverlay.Brush, textPosition);
                            if (textOverlay.Brush != Brushes.Black) textOverlay.Brush.Dispose();
                        }
                    }

                    photoBitmapsToOverlay.Clear();
                    logoToOverlay.Clear();
                    qrToOverlay.Clear();
                    otherBitmapsToOverlay.Clear();
                    captureds.Clear();

                    // In non-preview mode GenerateQRCode runs twice per call, once at 110 for the
                    // canvas and once at 130 for the response; the canvas clone stays valid after
                    // the original is disposed.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)newCanvasBitmap.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }
            }
            catch (System.Exception m)
            {
                // Failures from any step are reported through the response with the exception text
                // rather than thrown to the caller.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + m.Message
                };
            }
        }
    }
}
