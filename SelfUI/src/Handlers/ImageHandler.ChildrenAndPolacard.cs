/*
 * Composes printable 1200x1800 layouts from captured photos, selected in the request or padded
 * with placeholder images, plus optional theme artwork, logos, QR codes, stickers and caption
 * text. Children and Polacard follow the same path: gather the captures, brighten them with
 * AdjustBrightness using MainViewModel.Instance.Brightness, then paint layers onto one Graphics in
 * order (background and theme, photos with borders, logos, QR codes, stickers, text) so each later
 * layer sits on top. Preview requests skip logos, QR codes and text. Each returns an
 * ImageProcessResponse holding a clone of the canvas, and any exception is turned into a failed
 * response carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using SelfUI.Models;
using SelfUI.ViewModel;
using Size = System.Drawing.Size;

namespace SelfUI.Handlers
{
	public static partial class ImageHandler
	{
		/// <summary>
		/// Builds a layout of two 600-px-wide halves: one 540x540 photo at the top of the left half
		/// and three stacked 540x540 photos in the right half, with logo, QR code and caption along
		/// the bottom of each half.
		/// </summary>
		[LogAspect]
		public static ImageProcessResponse Children(ImageProcessRequest request)
		{
			// Any exception, such as a missing image file or font, ends here with Success=false,
			// and the using-declared resources are disposed as the block exits.
			try
			{
				string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources",
					"Images", "General", "captured_");

				var captureds = new List<CapturedModel>();
				captureds.AddRange(request.Captureds.Where(x => x.IsSelected));

				// Placeholder numbering continues after the real selections: with one selected
				// capture, captured_2.jpg, captured_3.jpg and captured_4.jpg are appended.
				int numberIncrement = captureds.Count + 1;

				// Padding to at least four entries keeps the indexes 0 to 3 below valid; if more
				// than four are selected, only the first four are drawn.
				while (captureds.Count < 4)
				{
					var pth = $"{path}{numberIncrement}.jpg";

					captureds.Add(new CapturedModel()
					{
						IsSelected = true,
						IsPreview = true,
						Path = pth
					});

					numberIncrement++;
				}

				// Selected captures and placeholders both have IsSelected set, so this filter
				// keeps every entry.
				captureds = captureds.Where(c => c.IsSelected).ToList();

				// Define canvas size
				const int photosWidth = 1200;
				const int photosHeigth = 1800;

				//Captured Images render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				List<(Bitmap bitmap, Point position, Size size)> bitmaps = new List<(Bitmap, Point, Size)>();

				using var first = AdjustBrightness(new Bitmap(captureds[0].Path),
					(int)MainViewModel.Instance.Brightness);
				using var second = AdjustBrightness(new Bitmap(captureds[1].Path), (int)MainViewModel.Instance.Brightness);
				using var third = AdjustBrightness(new Bitmap(captureds[2].Path), (int)MainViewModel.Instance.Brightness);
				using var fourth = AdjustBrightness(new Bitmap(captureds[3].Path), (int)MainViewModel.Instance.Brightness);

				// The list holds copies because the drawing loop disposes each list bitmap, while
				// first to fourth are disposed by their using declarations. The right column slots
				// are spaced 550 px apart (30, 580, 1130), leaving 10-px gaps.
				bitmaps.Add((new Bitmap(first), new Point(30, 30), new Size(540, 540)));
				bitmaps.Add((new Bitmap(second), new Point(630, 30), new Size(540, 540)));
				bitmaps.Add((new Bitmap(third), new Point(630, 580), new Size(540, 540)));
				bitmaps.Add((new Bitmap(fourth), new Point(630, 1130), new Size(540, 540)));

				//Logo Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var logos = new List<(Bitmap bitmap, Point position, Size size)>();

				// Logos, QR codes and text are only added for final output; in preview these lists
				// stay empty and their drawing loops do nothing.
				if (!request.IsPreview)
					logos = new List<(Bitmap bitmap, Point position, Size size)>
					{
						(new(MainViewModel.Instance.Logo), new Point(30, 1690), new Size(90, 90)),
						(new(MainViewModel.Instance.Logo), new Point(630, 1690), new Size(90, 90))
					};

				//QR Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var qrs = new List<(Bitmap bitmap, Point position, Size size)>();

				if (!request.IsPreview)
					qrs = new List<(Bitmap bitmap, Point position, Size size)>
					{
						(GenerateQRCode(request.OutputPath, 110, 110), new Point(460, 1680), new Size(110, 110)),
						(GenerateQRCode(request.OutputPath, 110, 110), new Point(1060, 1680), new Size(110, 110))
					};

				//Font
				using var fonts = new PrivateFontCollection();
				fonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
					"Resources",
					"Fonts", "Ubuntu-Regular.ttf"));
				// The collection holds only the one font file added above, so Families[0] is that
				// family; the size 28 is in points, the default unit of this Font constructor.
				using var font = new Font(fonts.Families[0], 28);

				// Brushes.Black is a shared system brush and is not disposed here.
				var brush = Brushes.Black;

				//Text Render
				//Text params: (text, (x, y), font, brush)
				var texts = new List<(string, PointF position, Font font, Brush brush)>();

				var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);

				// These points are text centres, not top-left corners: 300 and 900 are the middles
				// of the two 600-px halves, and the text loop shifts by half the measured size.
				if (!request.IsPreview)
					texts = new List<(string, PointF position, Font font, Brush brush)>
					{
						(request.Text, new PointF(300f, 1730f), font, brush),
						(request.Text, new PointF(900f, 1730f), font, brush)
					};

				//Sticker Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var stickers = new List<(Bitmap bitmap, Point position, Size size)>();

				var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
				// The first selected sticker is drawn once in each half, the second and third once
				// each in the right half; any further stickers are ignored.
				for (int i = 0; i < selectedStickers.Count; i++)
				{
					if (i == 0)
					{
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(15, 365), new Size(190, 190)));
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(615, 365), new Size(190, 190)));
					}

					if (i == 1)
					{
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 915), new Size(190, 190)));
					}

					if (i == 2)
					{
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(995, 1465), new Size(190, 190)));
					}
				}

				//Theme Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

				// Create a new bitmap for the full output
				using var finalBitmap = new Bitmap(photosWidth, photosHeigth);
				using var graphics = Graphics.FromImage(finalBitmap);

				// The theme is stretched over the whole canvas before anything else. Without one,
				// the new bitmap stays transparent behind the photos.
				if (!string.IsNullOrEmpty(selectedTheme?.Print))
				{
					using var image = new Bitmap(selectedTheme.Print);

					graphics.DrawImage(image, 0, 0, photosWidth, photosHeigth);
				}

				// Draw images
				foreach (var (bitmap, position, size) in bitmaps)
				{
					// The scaled and cropped bitmap is drawn into the slot rectangle, so DrawImage
					// stretches it if its dimensions differ from the slot.
					using var scaledBitmap = ScaleByWidth(bitmap, size.Width);
					using var formattedBitmap = CropCenter(scaledBitmap, size.Width, size.Height);
					// RotateNoneFlipNone leaves the image as is; Polacard rotates at this same
					// step.
					formattedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipNone);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));

					using var pen = new Pen(Color.Black, 2);
					// The 2-px border is drawn after the photo so it stays visible over the
					// photo's edges.
					graphics.DrawRectangle(pen, new Rectangle(position, size));

					// This disposes the copy made when the list was built.
					bitmap.Dispose();
				}

				//Draw logos
				foreach (var (bitmap, position, size) in logos)
				{
					using var formattedBitmap = new Bitmap(bitmap);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Draw qrs
				foreach (var (bitmap, position, size) in qrs)
				{
					using var formattedBitmap = new Bitmap(bitmap);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Draw stickers
				foreach (var (bitmap, position, size) in stickers)
				{
					using var formattedBitmap = new Bitmap(bitmap);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Write text
				foreach (var (text, position, textFont, textBrush) in texts)
				{
					// Halving the measured size centres the text on its anchor: text 200 px wide
					// anchored at x=300 starts at x=200.
					SizeF textSize = graphics.MeasureString(text, textFont);
					PointF textLoc = new PointF(position.X - textSize.Width / 2, position.Y - textSize.Height / 2);
					graphics.DrawString(text, textFont, textBrush, textLoc);
				}

				bitmaps.Clear();
				logos.Clear();
				qrs.Clear();
				stickers.Clear();
				captureds.Clear();

				// A clone is returned because finalBitmap is disposed when the method's using
				// scope ends. The separate 130x130 QR image is returned only for final output and
				// is null in preview.
				return new ImageProcessResponse
				{
					Success = true,
					Image = (Bitmap)finalBitmap.Clone(),
					QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
					Message = "Image processed successfully"
				};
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
		/// Builds a two-panel card with a dashed fold line at y=900, where each photo, logo,
		/// sticker and caption is rotated 90 degrees on the canvas.
		/// </summary>
		[LogAspect]
		public static ImageProcessResponse Polacard(ImageProcessRequest request)
		{
			try
			{
				string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources",
					"Images", "General", "captured_");

				var captureds = new List<CapturedModel>();
				captureds.AddRange(request.Captureds.Where(x => x.IsSelected));

				int numberIncrement = captureds.Count + 1;

				// Pads to two entries with the same placeholder numbering as Children, so indexes
				// 0 and 1 below are valid.
				while (captureds.Count < 2)
				{
					var pth = $"{path}{numberIncrement}.jpg";

					captureds.Add(new CapturedModel()
					{
						IsSelected = true,
						IsPreview = true,
						Path = pth
					});

					numberIncrement++;
				}

				captureds = captureds.Where(c => c.IsSelected).ToList();

				// Define canvas size
				const int photosWidth = 1200;
				const int photosHeigth = 1800;

				//Captured Images render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				List<(Bitmap bitmap, Point position, Size size)> bitmaps = new List<(Bitmap, Point, Size)>();

				using var first = AdjustBrightness(new Bitmap(captureds[0].Path), (int)MainViewModel.Instance.Brightness);
				using var second = AdjustBrightness(new Bitmap(captureds[1].Path), (int)MainViewModel.Instance.Brightness);

				// Slots are declared 800x1000, but the drawing loop swaps them to 1000x800 after
				// rotation. The first photo covers y 50 to 850 and the second y 950 to 1750, on
				// either side of the fold at 900.
				bitmaps.Add((new Bitmap(first), new Point(150, 50), new Size(800, 1000)));
				bitmaps.Add((new Bitmap(second), new Point(150, 950), new Size(800, 1000)));

				//Logo Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var logos = new List<(Bitmap bitmap, Point position, Size size)>();

				if (!request.IsPreview)
					logos = new List<(Bitmap bitmap, Point position, Size size)>
					{
						(new(MainViewModel.Instance.Logo), new Point(25, 35), new Size(90, 90)),
						(new(MainViewModel.Instance.Logo), new Point(25, 955), new Size(90, 90))
					};

				//QR Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var qrs = new List<(Bitmap bitmap, Point position, Size size)>();

				// The QR code is generated at 130x130 but drawn into a 110x110 box, so it is
				// scaled down.
				if (!request.IsPreview)
					qrs = new List<(Bitmap bitmap, Point position, Size size)>
					{
						(GenerateQRCode(request.OutputPath, 130, 130), new Point(25, 740), new Size(110, 110)),
						(GenerateQRCode(request.OutputPath, 130, 130), new Point(25, 1640), new Size(110, 110))
					};

				//Font
				using var fonts = new PrivateFontCollection();
				fonts.AddFontFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
					"Resources",
					"Fonts", "Ubuntu-Regular.ttf"));
				using var font = new Font(fonts.Families[0], 36);

				//Text Render
				//Text params: (text, (x, y), font, brush)
				var texts = new List<(string, PointF position, Font font, Brush brush)>();

				var pallete = request.SelectedMenu.Pallets.FirstOrDefault(f => f.IsSelected);

				// Each caption uses the palette's Foreground as an HTML colour when present,
				// otherwise black. Every entry gets its own SolidBrush, which the text loop
				// disposes. An unparsable colour string throws and ends in the failure response.
				if (!request.IsPreview)
					texts = new List<(string, PointF position, Font font, Brush brush)>
					{
						(request.Text, new PointF(70f, 450f), font,
							string.IsNullOrEmpty(pallete?.Foreground)
								? Brushes.Black
								: new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground))),
						(request.Text, new PointF(70f, 1350f), font,
							string.IsNullOrEmpty(pallete?.Foreground)
								? Brushes.Black
								: new SolidBrush(ColorTranslator.FromHtml(pallete.Foreground)))
					};

				//Sticker Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var stickers = new List<(Bitmap bitmap, Point position, Size size)>();

				var selectedStickers = request.SelectedMenu.Stickers.Where(f => f.IsSelected).ToList();
				// Only the first two selected stickers are placed, one per half; later ones are
				// ignored.
				for (int i = 0; i < selectedStickers.Count; i++)
				{
					if (i == 0)
					{
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(190, 50), new Size(190, 190)));
					}

					if (i == 1)
					{
						stickers.Add((new Bitmap(selectedStickers[i].Sticker), new Point(190, 1550),
							new Size(190, 190)));
					}
				}

				//Theme Render
				//Rectangle params: (formattedBitmap, (x, y), (width, height))
				var selectedTheme = request.SelectedMenu.Themes.FirstOrDefault(f => f.IsSelected);

				// Create a new bitmap for the full output
				using var finalBitmap = new Bitmap(photosWidth, photosHeigth);
				using var graphics = Graphics.FromImage(finalBitmap);

				// The palette background is filled first, so transparent areas of a theme drawn
				// next show this colour.
				if (!string.IsNullOrEmpty(pallete?.Background))
				{
					var color = ColorTranslator.FromHtml(pallete.Background);
					graphics.Clear(color);
				}

				if (!string.IsNullOrEmpty(selectedTheme?.Print))
				{
					using var image = new Bitmap(selectedTheme.Print);

					graphics.DrawImage(image, 0, 0, photosWidth, photosHeigth);
				}

				// Draw images
				foreach (var (bitmap, position, size) in bitmaps)
				{
					using var scaledBitmap = ScaleByWidth(bitmap, size.Width);
					using var formattedBitmap = CropCenter(scaledBitmap, size.Width, size.Height);
					// Rotate90FlipNone turns the bitmap clockwise and swaps its width and height,
					// which is why newSize swaps them for both the image and its border.
					formattedBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

					var newSize = new Size(size.Height, size.Width);
					graphics.DrawImage(formattedBitmap, new RectangleF(position, newSize));

					using var pen = new Pen(Color.Black, 2);
					graphics.DrawRectangle(pen, new Rectangle(position, newSize));

					bitmap.Dispose();
				}

				//Draw logos
				foreach (var (bitmap, position, size) in logos)
				{
					using var formattedBitmap = new Bitmap(bitmap);
					// Logos are rotated the same way as the photos so they read in the same
					// direction.
					formattedBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Draw qrs
				foreach (var (bitmap, position, size) in qrs)
				{
					using var formattedBitmap = new Bitmap(bitmap);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Draw stickers
				foreach (var (bitmap, position, size) in stickers)
				{
					using var formattedBitmap = new Bitmap(bitmap);
					formattedBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

					graphics.DrawImage(formattedBitmap, new RectangleF(position, size));
					bitmap.Dispose();
				}

				//Write text
				foreach (var (text, position, textFont, textBrush) in texts)
				{
					SizeF textSize = graphics.MeasureString(text, textFont);

					// The origin is moved to the anchor and rotated, so drawing at minus half the
					// measured size centres the rotated text there. ResetTransform must follow, or
					// the next caption and the fold line would be drawn in the rotated space.
					graphics.TranslateTransform(position.X, position.Y);
					graphics.RotateTransform(90);
					graphics.DrawString(text, textFont, textBrush,
						new PointF(-textSize.Width / 2, -textSize.Height / 2));
					graphics.ResetTransform();
					// The palette brushes created per caption are disposed here, while the shared
					// Brushes.Black, matched by reference, is left alone.
					if (textBrush != Brushes.Black) textBrush.Dispose();
				}

				//Draw lines
				using var foldLinePen = new Pen(Color.Black, 3)
				{
					DashStyle =
						System.Drawing.Drawing2D.DashStyle.Dash
				};
				
				// The dashed fold runs across the full width at half the canvas height and is
				// drawn last, so it lies on top of every other layer.
				var startPoint = new Point(0, 900);
				var endPoint = new Point(photosWidth, 900);
				graphics.DrawLine(foldLinePen, startPoint, endPoint);

				bitmaps.Clear();
				logos.Clear();
				qrs.Clear();
				stickers.Clear();
				captureds.Clear();

				return new ImageProcessResponse
				{
					Success = true,
					Image = (Bitmap)finalBitmap.Clone(),
					QR = request.IsPreview ? null : GenerateQRCode(request.OutputPath, 130, 130),
					Message = "Image processed successfully"
				};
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
