/*
 * Builds a 1200x1800 print sheet made of two 600-wide strips, each holding three 540x540 photos,
 * with a logo, QR code and caption in each strip's footer unless the request is a preview. The
 * selected captures are padded to six from numbered captured_ files beside the assembly,
 * brightness-adjusted, scaled by width and centre-cropped. The sheet is drawn in layers: palette
 * colour, then theme image, then photos with borders, logos, QR codes, stickers and text. Any
 * exception becomes a failed response that carries the exception message.
 */
using QRCoder;
using SelfUI.Models;
using SelfUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelfUI.Handlers;

public static partial class ImageHandler
{
    /// <summary>
    /// Returns a clone of the finished sheet and, outside preview, a separate 130x130 QR code for
    /// the output path.
    /// </summary>
    [LogAspect]
    public static ImageProcessResponse Photoroll(ImageProcessRequest request)
    {
        try
        {
            // This is a file name prefix, not a folder: the padding files are named
            // captured_1.jpg, captured_2.jpg and so on.
            string captured_path = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", "General", "captured_");
            var caps = new List<CapturedModel>();
            caps.AddRange(request.Captureds.Where(x => x.IsSelected));
            // Padding continues the numbering after the selected count, so two selected captures
            // are padded with captured_3 to captured_6.
            int id = caps.Count + 1;
            // If more than six captures are selected, nothing is added here and only the first six
            // are drawn.
            while (caps.Count < 6)
            {
                string path = $"{captured_path}{id}.jpg";
                CapturedModel model = new CapturedModel
                {
                    IsSelected = true,
                    IsPreview = true,
                    Path = path
                };
                caps.Add(model);
                id++;
            }
            caps = caps.Where(c => c.IsSelected).ToList();

            var images = new List<(Bitmap imge, Point point, Size size)>();

            using Bitmap img1 = AdjustBrightness(new Bitmap(caps[0].Path), (int)MainViewModel.Instance.Brightness);
            using Bitmap img2 = AdjustBrightness(new Bitmap(caps[1].Path), (int)MainViewModel.Instance.Brightness);
            using Bitmap img3 = AdjustBrightness(new Bitmap(caps[2].Path), (int)MainViewModel.Instance.Brightness);
            using Bitmap img4 = AdjustBrightness(new Bitmap(caps[3].Path), (int)MainViewModel.Instance.Brightness);
            using Bitmap img5 = AdjustBrightness(new Bitmap(caps[4].Path), (int)MainViewModel.Instance.Brightness);
            using Bitmap img6 = AdjustBrightness(new Bitmap(caps[5].Path), (int)MainViewModel.Instance.Brightness);

            // Each copy outlives the brightness-adjusted original that the using statement
            // disposes at method exit, and the draw loop disposes each copy. Left strip rows start
            // at y 30, 580 and 1130, leaving 10 pixel gaps, and the last photo ends at 1670, above
            // the footer.
            images.Add((new Bitmap(img1), new Point(30, 30), new Size(540, 540)));
            images.Add((new Bitmap(img2), new Point(30, 580), new Size(540, 540)));
            images.Add((new Bitmap(img3), new Point(30, 1130), new Size(540, 540)));
            images.Add((new Bitmap(img4), new Point(630, 30), new Size(540, 540)));
            images.Add((new Bitmap(img5), new Point(630, 580), new Size(540, 540)));
            images.Add((new Bitmap(img6), new Point(630, 1130), new Size(540, 540)));

            // Logos sit at the left end of each footer, at the same x as the photos.
            var logos = new List<(Bitmap logo, Point point, Size size)>();
            if (!request.IsPreview)
            {
                logos = new List<(Bitmap logo, Point point, Size size)>
                {
                    (new Bitmap(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)),
                    (new Bitmap(MainViewModel.Instance.Logo), new Point(630, 1690), new Size(90, 90))
                };
            }

            var qrCodes = new List<(Bitmap QRImage, Point point, Size size)>();
            if (!request.IsPreview)
            {
                // The QR codes encode the output path; 460 + 110 = 570 puts their right edge flush
                // with the photos' right edge.
                qrCodes = new List<(Bitmap QRImage, Point point, Size size)>
                {
                    (GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110)),
                    (GenerateQRCode(request.OutputPath, 110, 110), new Point(1060, 1680), new Size(110, 110))
                };
            }

            using var pf = new PrivateFontCollection();
            string FontPath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Fonts", "Ubuntu-Regular.ttf");
            // The font file must exist next to the assembly, or the catch turns this into a failed
            // response.
            pf.AddFontFile(FontPath);

            using var font = new Font(pf.Families[0], 28);

            var texts = new List<(string text, PointF point, Font font, Brush brush)>();
            // Without a selected palette the text is black and the sheet is not coloured.
            var pallette = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);
            if (!request.IsPreview)
            {
                // These points are the centres of each half (300 and 900), because the draw loop
                // centres the text on them.
                texts = new List<(string text, PointF point, Font font, Brush brush)>
                {
                    (request.Text, new PointF(300, 1730), font, string.IsNullOrEmpty(pallette?.Foreground) ?  Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallette.Foreground))),
                    (request.Text, new PointF(900, 1730), font, string.IsNullOrEmpty(pallette?.Foreground) ?  Brushes.Black : new SolidBrush(ColorTranslator.FromHtml(pallette.Foreground)))
                };
            }

            var stickers = new List<(Bitmap sticker, Point point, Size size)>();
            var stk = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
            // Only the first three selected stickers are used, and each is placed on both strips
            // with a 600 pixel offset.
            for (int i = 0; i < stk.Count; i++)
            {
                if (i == 0)
                {
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(15, 365), new Size(190, 190)));
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(615, 365), new Size(190, 190)));
                }
                if (i == 1)
                {
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(395, 915), new Size(190, 190)));
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(995, 915), new Size(190, 190)));
                }
                if (i == 2)
                {
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(15, 1465), new Size(190, 190)));
                    stickers.Add((new Bitmap(stk[i].Sticker), new Point(615, 1465), new Size(190, 190)));
                }
            }

            var theme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

            // Disposed when the method returns, so the response gets a clone.
            using var finalImage = new Bitmap(1200, 1800);
            using (var g = Graphics.FromImage(finalImage))
            {
                // The palette colour is painted first, so a theme image drawn next covers it
                // except where the image is transparent.
                if (!string.IsNullOrEmpty(pallette?.Background))
                {
                    Color background = ColorTranslator.FromHtml(pallette.Background);
                    g.Clear(background);
                }
                if (!string.IsNullOrEmpty(theme?.Print))
                {
                    using Bitmap background = new(theme.Print);
                    g.DrawImage(background, 0, 0, 1200, 1800);
                }

                foreach (var item in images)
                {
                    // Scaling to the box width first lets the centre crop trim only the excess
                    // height.
                    Bitmap resized = ScaleByWidth(item.imge, item.size.Width);
                    using Bitmap croppedImage = CropCenter(resized, item.size.Width, item.size.Height);
                    croppedImage.RotateFlip(RotateFlipType.RotateNoneFlipNone);
                    g.DrawImage(croppedImage, new Rectangle(item.point, item.size));
                    using Pen borderPen = new Pen(Color.Black, 2);
                    g.DrawRectangle(borderPen, new Rectangle(item.point, item.size));
                    item.imge.Dispose();
                }

                foreach (var item in logos)
                {
                    using Bitmap logoBitmap = new Bitmap(item.logo);
                    g.DrawImage(logoBitmap, new Rectangle(item.point, item.size));
                    item.logo.Dispose();
                }

                foreach (var item in qrCodes)
                {
                    using Bitmap qrCodeBitmap = new Bitmap(item.QRImage);
                    g.DrawImage(qrCodeBitmap, new Rectangle(item.point, item.size));
                    item.QRImage.Dispose();
                }

                foreach (var item in stickers)
                {
                    using Bitmap stickerBitmap = new Bitmap(item.sticker);
                    g.DrawImage(stickerBitmap, new Rectangle(item.point, item.size));
                    item.sticker.Dispose();
                }

                foreach (var item in texts)
                {
                    // With a measured width of 200, the left caption starts at x = 300 - 100 =
                    // 200.
                    SizeF size = g.MeasureString(item.text, item.font);

                    PointF p = new PointF(item.point.X - size.Width / 2, item.point.Y - size.Height / 2);
                    g.DrawString(item.text, item.font, item.brush, p);
                    // Brushes.Black is a shared static brush, so only the SolidBrush created per
                    // entry is disposed.
                    if (item.brush != Brushes.Black) item.brush.Dispose();
                }
            }

            images.Clear();
            logos.Clear();
            qrCodes.Clear();
            stickers.Clear();
            caps.Clear();
            // Cloning is needed because finalImage is disposed by its using declaration once this
            // method exits.
            return new ImageProcessResponse
            {
                Success = true,
                Image = (Bitmap)finalImage.Clone(),
                QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
                Message = "Image processed successfully"
            };
        }
        catch (Exception ex)
        {
            // The failure response leaves QR unset.
            return new ImageProcessResponse
            {
                Success = false,
                Image = null,
                Message = $"An error occurred: {ex.Message}"
            };
        }
    }
}
