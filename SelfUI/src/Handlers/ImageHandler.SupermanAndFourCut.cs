/*
 * Composes a printable 1200×1800 photo-strip image from a request's selected captures. Superman
 * lays out three square shots in one column, and FourCut lays out four tall shots in two staggered
 * columns. Each method first pads missing shots with placeholder files, then loads and
 * brightness-adjusts them. It gathers (bitmap, position, size) entries for photos, logo, QR code
 * and stickers, plus caption entries, and draws them onto one canvas in a fixed order, so later
 * layers cover earlier ones. Preview requests skip the logo, QR code and caption, and any
 * exception becomes a failed ImageProcessResponse carrying its message.
 */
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
        /// Three-photo layout: 540×540 slots at x=30 and y=30, 580 and 1130. That leaves 10 pixels
        /// between slots (30+540=570, next slot at 580), and all three sit in the left part of the
        /// 1200-wide canvas.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Superman(ImageProcessRequest request)
        {
            try
            {
                // Placeholder paths are this prefix plus a number and ".jpg", in the General
                // images folder beside the executing assembly.
                var dummy = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected == true));
                // Numbering continues after the real shots: with one selected capture, nextNumber
                // is 2, so captured_2.jpg and captured_3.jpg fill the two empty slots.
                var nextNumber = captureds.Count + 1;

                // Pads only when fewer than three are selected. With more than three, the extra
                // captures stay in the list, but only indexes 0 to 2 are read below.
                while (captureds.Count < 3)
                {
                    var dummyPath = $"{dummy}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = dummyPath
                    });
                    nextNumber++;
                }

                // Placeholders are added with IsSelected true and the real captures were already
                // filtered, so this filter keeps every entry.
                captureds = captureds.Where(c => c.IsSelected == true).ToList();
                var pictures = new List<(Bitmap, Point, Size)>();
                // Each file is loaded and passed to AdjustBrightness with the shared brightness
                // setting. The using block disposes both at its end, which is why copies are
                // stored in pictures.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var image3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                {
                    // These copies outlive the using block and are disposed one by one in the
                    // drawing loop after being drawn.
                    pictures.Add((new Bitmap(image1), new Point(30, 30), new Size(540, 540)));
                    pictures.Add((new Bitmap(image2), new Point(30, 580), new Size(540, 540)));
                    pictures.Add((new Bitmap(image3), new Point(30, 1130), new Size(540, 540)));
                }
                var logos = new List<(Bitmap, Point, Size)>();
                // Logo, QR code and caption are left out of previews, so those lists stay empty
                // and their drawing loops do nothing.
                if (!request.IsPreview)
                {
                    logos = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo),new Point(30, 1690), new Size(90, 90))
                    };
                }
                var qr = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                {
                    // This 110×110 code is drawn onto the print itself; the response's QR property
                    // gets a separate 130×130 code generated at return.
                    qr = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110),new Point(460, 1680), new Size(110, 110))
                    };
                }
                // The font comes from the bundled TTF file next to the assembly; if the file
                // cannot be loaded the exception lands in the catch below.
                using var pfc = new PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using var font = new Font(pfc.Families[0], 28);
                var strings = new List<(string, PointF, Font, Brush)>();
                // The first selected palette, if any, sets the caption colour. With no palette or
                // an empty Foreground the caption is black; an invalid colour string makes
                // FromHtml throw.
                var pallette = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected == true);
                if (!request.IsPreview)
                {
                    // The caption point is its centre, not its top-left corner; the drawing loop
                    // shifts it by half the measured text size.
                    strings = new List<(string, PointF, Font, Brush)>
                    {
                        (request.Text, new PointF(300, 1730), font, String.IsNullOrEmpty(pallette?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallette.Foreground)))
                    };
                }

                var stickers = new List<(Bitmap, Point, Size)>();
                // Only the first three selected stickers get a position; any further ones are
                // ignored. Each 190×190 sticker overlaps the edge of a photo slot, and stickers
                // are drawn after the photos, so they cover them.
                var stickersSelected = request.SelectedMenu.Stickers.Where(f => f.IsSelected == true).ToList();
                for (int i = 0; i < stickersSelected.Count; i++)
                {
                    if (i == 0) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    if (i == 1) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    if (i == 2) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected == true);
                // With no selected theme print, any area not covered by a later layer keeps the
                // new bitmap's initial transparent pixels, because this method does not apply the
                // palette background.
                using (var bitmap = new Bitmap(1200, 1800))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // The theme print is stretched over the whole canvas first, so every later
                        // layer is drawn on top of it.
                        if (!String.IsNullOrEmpty(theme?.Print))
                        {
                            using var back = new Bitmap(theme.Print);
                            graphics.DrawImage(back, 0, 0, 1200, 1800);
                        }

                        foreach (var picture in pictures)
                        {
                            // The photo copy goes through ScaleByWidth with the slot width and
                            // then CropCenter with the slot size. The result is drawn into the
                            // slot rectangle and outlined with a 2-pixel black border.
                            using (var scaled = ScaleByWidth(picture.Item1, picture.Item3.Width))
                            using (var bmp = CropCenter(scaled, picture.Item3.Width, picture.Item3.Height))
                            {
                                bmp.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                graphics.DrawImage(bmp, new Rectangle(picture.Item2, picture.Item3));
                                using (var pen = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(pen, new Rectangle(picture.Item2, picture.Item3));
                            }

                            // Releases the copy made at load time once it has been drawn.
                            picture.Item1.Dispose();
                        }

                        // Logo, QR and sticker entries are each drawn through a temporary copy,
                        // and the stored bitmap is disposed right after.
                        foreach (var item in logos)
                        {
                            using (var logoItem = new Bitmap(item.Item1))
                                graphics.DrawImage(logoItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var item in qr)
                        {
                            using (var qrItem = new Bitmap(item.Item1))
                                graphics.DrawImage(qrItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var item in stickers)
                        {
                            using (var stickerItem = new Bitmap(item.Item1))
                                graphics.DrawImage(stickerItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var str in strings)
                        {
                            // Centres the text on its point. For example, a caption measuring
                            // 200×40 is drawn from (300-100, 1730-20) = (200, 1710).
                            var size = graphics.MeasureString(str.Item1, str.Item3);
                            var point = new PointF(str.Item2.X - (size.Width / 2), str.Item2.Y - (size.Height / 2));
                            graphics.DrawString(str.Item1, str.Item3, str.Item4, point);
                            // Brushes.Black is a shared system brush and must not be disposed, so
                            // only a SolidBrush built from the palette colour is released here.
                            if (str.Item4 != Brushes.Black) str.Item4.Dispose();
                        }
                    }

                    // Clearing drops the list references; the bitmaps they held were already
                    // disposed in the loops above.
                    pictures.Clear();
                    logos.Clear();
                    qr.Clear();
                    stickers.Clear();
                    captureds.Clear();

                    // The canvas is disposed when this using block ends, so the response carries a
                    // clone.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)bitmap.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully",
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure returns Success false with the exception message; the response's QR
                // is not set. Causes include a missing capture, logo, sticker or font file, or a
                // bad colour string.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {e.Message}",
                };
            }
        }

        /// <summary>
        /// Four-photo layout: two columns of 555×800 slots at x=30 and x=615, with 30-pixel side
        /// margins (615+555=1170). The right column is shifted 60 pixels down (y=90 and 920 against
        /// 30 and 860), and each column has 30 pixels between rows.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse FourCut(ImageProcessRequest request)
        {
            try
            {
                // Becomes true as soon as one placeholder is added; from then on, no photo slot
                // gets a border.
                var usedPlaceholders = false;
                var dummy = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
                var captureds = new List<CapturedModel>();
                captureds.AddRange(request.Captureds.Where(x => x.IsSelected == true));
                var nextNumber = captureds.Count + 1;

                // Pads to four: two selected captures give captured_3.jpg and captured_4.jpg.
                // Captures beyond the fourth are never drawn.
                while (captureds.Count < 4)
                {
                    var dummyPath = $"{dummy}{nextNumber}.jpg";
                    captureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = dummyPath
                    });
                    nextNumber++;

                    usedPlaceholders = true;
                }

                captureds = captureds.Where(c => c.IsSelected == true).ToList();
                var pictures = new List<(Bitmap, Point, Size)>();
                // Same load, brightness and copy sequence as in Superman, here for four images,
                // with the copies disposed after drawing.
                using (var source1 = new Bitmap(captureds[0].Path))
                using (var image1 = AdjustBrightness(source1, (int)MainViewModel.Instance.Brightness))
                using (var source2 = new Bitmap(captureds[1].Path))
                using (var image2 = AdjustBrightness(source2, (int)MainViewModel.Instance.Brightness))
                using (var source3 = new Bitmap(captureds[2].Path))
                using (var image3 = AdjustBrightness(source3, (int)MainViewModel.Instance.Brightness))
                using (var source4 = new Bitmap(captureds[3].Path))
                using (var image4 = AdjustBrightness(source4, (int)MainViewModel.Instance.Brightness))
                {
                    pictures.Add((new Bitmap(image1), new Point(30, 30), new Size(555, 800)));
                    pictures.Add((new Bitmap(image2), new Point(30, 860), new Size(555, 800)));
                    pictures.Add((new Bitmap(image3), new Point(615, 90), new Size(555, 800)));
                    pictures.Add((new Bitmap(image4), new Point(615, 920), new Size(555, 800)));
                }
                var logos = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                {
                    logos = new List<(Bitmap, Point, Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo),new Point(30, 1680), new Size(90, 90))
                    };
                }
                // The QR code sits at x=480, so its 110-pixel width ends at 590, in line with the
                // left column's right edge at 585.
                var qr = new List<(Bitmap, Point, Size)>();
                if (!request.IsPreview)
                {
                    qr = new List<(Bitmap, Point, Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 110, 110),new Point(480, 1675), new Size(110, 110))
                    };
                }
                using var pfc = new PrivateFontCollection();
                pfc.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf"));
                using var font = new Font(pfc.Families[0], 28);
                var strings = new List<(string, PointF, Font, Brush)>();
                var pallette = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected == true);
                if (!request.IsPreview)
                {
                    // Caption centred at (310, 1725), between the logo (x 30 to 120) and the QR
                    // code (x 480 to 590).
                    strings = new List<(string, PointF, Font, Brush)>
                    {
                        (request.Text, new PointF(310, 1725), font, String.IsNullOrEmpty(pallette?.Foreground) ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallette.Foreground)))
                    };
                }

                var stickers = new List<(Bitmap, Point, Size)>();
                var stickersSelected = request.SelectedMenu.Stickers.Where(f => f.IsSelected == true).ToList();
                // Only the first four selected stickers are placed. Each overlaps a slot's edge,
                // and the last one reaches x=1190, past the right column's 1170 edge but inside
                // the canvas.
                for (int i = 0; i < stickersSelected.Count; i++)
                {
                    if (i == 0) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(15, 620), new Size(190, 190)));
                    if (i == 1) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(615, 680), new Size(190, 190)));
                    if (i == 2) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(415, 1450), new Size(190, 190)));
                    if (i == 3) stickers.Add(new(new Bitmap(stickersSelected[i].Sticker), new Point(1000, 1510), new Size(190, 190)));
                }

                var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected == true);
                using (var bitmap = new Bitmap(1200, 1800))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        // Unlike Superman, the palette background fills the whole canvas first. A
                        // theme print drawn next covers it wherever the print is opaque.
                        if (!String.IsNullOrEmpty(pallette?.Background))
                        {
                            var color = ColorTranslator.FromHtml(pallette.Background);
                            graphics.Clear(color);
                        }

                        if (!String.IsNullOrEmpty(theme?.Print))
                        {
                            using var back = new Bitmap(theme.Print);
                            graphics.DrawImage(back, 0, 0, 1200, 1800);
                        }

                        foreach (var picture in pictures)
                        {
                            using (var scaled = ScaleByWidth(picture.Item1, picture.Item3.Width))
                            using (var bmp = CropCenter(scaled, picture.Item3.Width, picture.Item3.Height))
                            {
                                bmp.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                graphics.DrawImage(bmp, new Rectangle(picture.Item2, picture.Item3));
                                // Borders are skipped for all four slots whenever any slot holds a
                                // placeholder, not only for the placeholder slots.
                                if (!usedPlaceholders)
                                {
                                using (var pen = new Pen(Color.Black, 2))
                                    graphics.DrawRectangle(pen, new Rectangle(picture.Item2, picture.Item3));
                                }
                            }

                            picture.Item1.Dispose();
                        }

                        foreach (var item in logos)
                        {
                            using (var logoItem = new Bitmap(item.Item1))
                                graphics.DrawImage(logoItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var item in qr)
                        {
                            using (var qrItem = new Bitmap(item.Item1))
                                graphics.DrawImage(qrItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var item in stickers)
                        {
                            using (var stickerItem = new Bitmap(item.Item1))
                                graphics.DrawImage(stickerItem, new Rectangle(item.Item2, item.Item3));

                            item.Item1.Dispose();
                        }

                        foreach (var str in strings)
                        {
                            var size = graphics.MeasureString(str.Item1, str.Item3);
                            var point = new PointF(str.Item2.X - (size.Width / 2), str.Item2.Y - (size.Height / 2));
                            graphics.DrawString(str.Item1, str.Item3, str.Item4, point);
                            // As in Superman, only a brush built from the palette colour is
                            // disposed; the shared black brush is left alone.
                            if (str.Item4 != Brushes.Black) str.Item4.Dispose();
                        }
                    }

                    pictures.Clear();
                    logos.Clear();
                    qr.Clear();
                    stickers.Clear();
                    captureds.Clear();

                    // The clone outlives the canvas disposed at the end of this block. QR is only
                    // generated for non-preview requests.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)bitmap.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully",
                    };
                }
            }
            catch (Exception e)
            {
                // Same failure response as Superman: any exception yields Success false with its
                // message, and no image or QR.
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = $"An error occurred: {e.Message}",
                };
            }
        }
    }
}
