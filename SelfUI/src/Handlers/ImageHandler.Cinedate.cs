/*
 * Builds a 1200x1800 print from three captured photos: one large frame on top and two smaller
 * frames below. Each photo goes through AdjustBrightness, ScaleByWidth and CropCenter, is drawn
 * into its frame and gets a 2px black border. The background comes from the selected pallet
 * colour, and the selected theme image is drawn over it. A non-preview request also gets a logo, a
 * QR code of the output path and a centred caption. Up to three selected stickers go at fixed
 * spots, and the response carries a clone of the canvas or a failure message.
 */
using System.Drawing.Printing;
using QRCoder;
using System;
using System.IO;
using SelfUI.Models;
using SelfUI.ViewModel;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;

namespace SelfUI.Handlers
{
    public static partial class ImageHandler
    {
        /// <summary>
        /// Layers are drawn in this order: background, theme, photos, logo, QR, stickers, text.
        /// Later layers cover earlier ones where they overlap.
        /// </summary>
        [LogAspect]
        public static ImageProcessResponse Cinedate(ImageProcessRequest request)
        {
            // Any exception in the steps below, such as a missing capture file, ends in the
            // catch, which returns Success = false and a null Image instead of throwing.
            try
            {
                // Capture'ları birleştir
                string basePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"Resources\Images\General\captured_");

                // Keeps only the selected captures, in their original order.
                List<CapturedModel> newCaptureds = new List<CapturedModel>();
                newCaptureds.AddRange(request.Captureds.Where(x => x.IsSelected));

                // Placeholder numbering continues after the selected count. With one selected
                // capture the iterator starts at 2, so captured_2.jpg and captured_3.jpg fill
                // slots two and three. With none selected, captured_1 to captured_3 are used.
                int captureIterator = newCaptureds.Count + 1;

                // This only pads the list up to three. If more than three captures are selected,
                // all are kept but only the first three are drawn.
                while (newCaptureds.Count < 3)
                {
                    // basePath ends in "captured_", so adding the number and ".jpg" gives the file
                    // name.
                    string placeholderPath = $"{basePath}{captureIterator}.jpg";

                    newCaptureds.Add(new CapturedModel
                    {
                        IsSelected = true,
                        IsPreview = true,
                        Path = placeholderPath
                    });

                    captureIterator++;
                }

                // Capturelar boşluk ise
                newCaptureds = newCaptureds.Where(c => c.IsSelected).ToList();

                // The declared element names (bitmap, position, size) are the ones the loops below
                // use; the differing names in the constructor do not matter.
                List<(Bitmap bitmap, Point position, Size size)> imagePositions = new List<(Bitmap image, Point position, Size Size)>();

                // The first photo fills the top frame: 60 + 1080 + 60 = 1200, so the left and
                // right margins match. The (int) cast truncates a fractional Brightness.
                using (var brightened = AdjustBrightness(new Bitmap(newCaptureds[0].Path), (int)MainViewModel.Instance.Brightness))
                {
                    // The copy outlives the using block that disposes brightened. The draw loop
                    // disposes the copy.
                    imagePositions.Add((new Bitmap(brightened), new Point(60, 60), new Size(1080, 1050)));
                }

                using (var brightened = AdjustBrightness(new Bitmap(newCaptureds[1].Path), (int)MainViewModel.Instance.Brightness))
                {
                    // Bottom frames: 60 + 525 = 585, then a 30px gap to 615, and 615 + 525 = 1140,
                    // leaving a 60px right margin. The top frame ends at 60 + 1050 = 1110, so
                    // these start 30px lower at 1140 and end at 1620.
                    imagePositions.Add((new Bitmap(brightened), new Point(60, 1140), new Size(525, 480)));
                }

                using (var brightened = AdjustBrightness(new Bitmap(newCaptureds[2].Path), (int)MainViewModel.Instance.Brightness))
                {
                    imagePositions.Add((new Bitmap(brightened), new Point(615, 1140), new Size(525, 480)));
                }

                // Conditional
                List<(Bitmap bitmap, Point position, Size size)> logoPositions = new List<(Bitmap image, Point position, Size Size)>();

                // The logo is drawn only in the final output, 18px below the bottom frames.
                if (!request.IsPreview)
                {
                    logoPositions = new List<(Bitmap image, Point position, Size Size)>
                    {
                        (new Bitmap(MainViewModel.Instance.Logo), new Point(60, 1638), new Size(91, 91))
                    };
                }

                List<(Bitmap bitmap, Point position, Size size)> qrPositions = new List<(Bitmap image, Point position, Size Size)>();

                if (!request.IsPreview)
                {
                    // The QR code spans x 1030 to 1160 and y 1638 to 1768, mirroring the logo at
                    // the opposite margin.
                    qrPositions = new List<(Bitmap image, Point position, Size Size)>
                    {
                        (GenerateQRCode(request.OutputPath, 130, 130), new Point(1030, 1638), new Size(130, 130))
                    };
                }

                using PrivateFontCollection fontCollection = new PrivateFontCollection();
                // The font file is loaded from the Resources folder next to the executing
                // assembly; Families[0] is the family it adds.
                fontCollection.AddFontFile(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"Resources\Fonts\Ubuntu-Regular.ttf"));

                using Font printFont = new System.Drawing.Font(fontCollection.Families[0], 36);

                // Each text point is the centre of the text, not its top-left corner. 600 is the
                // horizontal middle of the 1200px canvas.
                List<(string text, PointF point, Font printFont, Brush brush)> textPositions = new List<(string text, PointF point, Font printFont, Brush brush)>();

                // Without a selected pallet the caption is black and the background is not set.
                var selectedPallet = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected == true);

                if (!request.IsPreview)
                {
                    // The shared Brushes.Black must not be disposed. Only a SolidBrush created
                    // here is disposed after drawing, in the text loop.
                    textPositions = new List<(string text, PointF point, Font printFont, Brush brush)>
                    {
                        (request.Text, new PointF(600f, 1683f), printFont, string.IsNullOrEmpty(selectedPallet?.Foreground) == true ? Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(selectedPallet.Foreground)))
                    };
                }

                List<(Bitmap bitmap, Point position, Size size)> stickerPositions = new List<(Bitmap image, Point position, Size Size)>();

                // Only the first three selected stickers get a position; any further ones are
                // ignored.
                var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected == true).ToList();

                for (int i = 0; i < selectedStickers.Count; i++)
                {
                    // Stickers are 190x190 and overlap photo corners: top-right of the large
                    // frame, bottom-left frame, and the lower right of the bottom-right frame (980
                    // + 190 = 1170).
                    if (i == 0)
                    {
                        stickerPositions.Add((new Bitmap(selectedStickers[i].Sticker), new Point(980, 34), new Size(190, 190)));
                    }

                    if (i == 1)
                    {
                        stickerPositions.Add((new Bitmap(selectedStickers[i].Sticker), new Point(35, 1125), new Size(190, 190)));
                    }

                    if (i == 2)
                    {
                        stickerPositions.Add((new Bitmap(selectedStickers[i].Sticker), new Point(980, 1430), new Size(190, 190)));
                    }
                }

                var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected == true);

                using (var canvas = new Bitmap(1200, 1800))
                {
                    using (var g = Graphics.FromImage(canvas))
                    {
                        // Arkaplanı ayarla (renk veya teme)
                        if (!string.IsNullOrEmpty(selectedPallet?.Background))
                        {
                            // ColorTranslator.FromHtml throws on text it cannot parse, which ends
                            // in the catch.
                            Color backgroundColor = ColorTranslator.FromHtml(selectedPallet.Background);
                            g.Clear(backgroundColor);
                        }
                        // The theme is stretched over the whole canvas. The pallet colour shows
                        // through only where the theme image is transparent.
                        if (!string.IsNullOrEmpty(selectedTheme?.Print))
                        {
                            using (var theme = new Bitmap(selectedTheme.Print))
                            {
                                g.DrawImage(theme, 0, 0, 1200, 1800);
                            }
                        }

                        // Tüm görselleri ekliyoruz
                        foreach (var (bitmap, position, size) in imagePositions)
                        {
                            // The photo is scaled to the frame width and then cropped around its
                            // centre to the frame height, so the aspect ratio is kept rather than
                            // stretched.
                            using (var scaledImage = ScaleByWidth(bitmap, size.Width)) // Bitmap'in scale işlemi için Image'ı Bitmap'e dönüştür
                            using (var croppedImage = CropCenter(scaledImage, size.Width, size.Height)) // Logoyu kırp
                            {
                                // RotateNoneFlipNone leaves the image as it is.
                                croppedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                                g.DrawImage(croppedImage, new Rectangle(position, size)); // Logoyu çiz
                            }

                            using (Pen pen = new Pen(Color.Black, 2))
                            {
                                // The border is drawn over the edges of the photo, on the same
                                // rectangle.
                                g.DrawRectangle(pen, new Rectangle(position, size));
                            }
                            // Disposes the copy made when the list was built; the loop then keeps
                            // no reference to it.
                            bitmap.Dispose(); // Bitmap'i serbest bırak
                        }

                        foreach (var (bitmap, position, size) in logoPositions)
                        {
                            // Draws from a further copy, then disposes the list's bitmap below.
                            // The same pattern is used for the QR codes and stickers.
                            using (var logoImage = new Bitmap(bitmap)) // Bitmap'in scale işlemi için Image'ı Bitmap'e dönüştür
                            {
                                g.DrawImage(logoImage, new Rectangle(position, size)); // Logoyu çiz
                            }

                            bitmap.Dispose(); // Bitmap'i serbest bırak
                        }

                        foreach (var (bitmap, position, size) in qrPositions)
                        {
                            using (var qrImage = new Bitmap(bitmap)) // Bitmap'in scale işlemi için Image'ı Bitmap'e dönüştür
                            {
                                g.DrawImage(qrImage, new Rectangle(position, size)); // Logoyu çiz
                            }

                            bitmap.Dispose(); // Bitmap'i serbest bırak
                        }

                        foreach (var (bitmap, position, size) in stickerPositions)
                        {
                            using (var stickerImage = new Bitmap(bitmap))
                            {
                                g.DrawImage(stickerImage, new Rectangle(position, size));
                            }

                            bitmap.Dispose(); // Bitmap'i serbest bırak
                        }

                        foreach (var (text, point, font, brush) in textPositions)
                        {
                            // Measure, translate to the centre point, then draw offset by minus
                            // half the size so the text is centred on (600, 1683).
                            SizeF txtsize = g.MeasureString(text, font);
                            g.TranslateTransform(point.X, point.Y);
                            g.DrawString(text, font, brush, new PointF(-txtsize.Width / 2, -txtsize.Height / 2));
                            // This is a reference check, so only brushes created for this caption
                            // are disposed.
                            if (brush != Brushes.Black) brush.Dispose();
                            // Without the reset, the translation would shift everything drawn
                            // after this text.
                            g.ResetTransform();
                        }
                    }

                    // Temp proccess materials
                    imagePositions.Clear();
                    // Clearing only empties the lists; their bitmaps were already disposed in the
                    // draw loops.
                    logoPositions.Clear();
                    qrPositions.Clear();
                    stickerPositions.Clear();
                    newCaptureds.Clear();

                    // Returning a clone keeps the image valid after the using block disposes
                    // canvas. The QR bitmap is generated again here, separate from the one drawn
                    // onto the canvas.
                    return new ImageProcessResponse
                    {
                        Success = true,
                        Image = (Bitmap)canvas.Clone(),
                        QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                        Message = "Image processed successfully"
                    };
                }

            }
            catch (Exception ex)
            {
                // Hata olursa geriye null döndür
                return new ImageProcessResponse
                {
                    Success = false,
                    Image = null,
                    Message = "An error occurred: " + ex.Message // Hata mesajını da döndürelim
                };
            }
        }
    }
}
