/*
 * Runs ImageHandler's photo processing on a generated blank image and checks the sizes and pixels
 * it returns. The first test writes a 400x500 JPEG to the temp folder and passes it through
 * PassPhoto twice with the same request. It then deletes the file in finally, whatever the asserts
 * found. The second test reaches the private static AdjustBrightness by reflection and compares
 * pixel channels before and after.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using SelfUI.Handlers;
using SelfUI.Models;
using Xunit;

namespace SelfUI.Tests
{
    public class ImageHelperTests
    {
        [Fact]
        public void PassPhoto_PreviewRequest_CropsShot_QRWithDecupeCode_ShippedIconWithout()
        {
            var shot = Path.Combine(Path.GetTempPath(), "selfui-passphoto.jpg");
            using (var bitmap = new Bitmap(400, 500))
                bitmap.Save(shot, System.Drawing.Imaging.ImageFormat.Jpeg);
            try
            {
                // Built as GeneratePreview builds it: no output path and no gallery.
                var request = new ImageProcessRequest
                {
                    Captureds = new List<CapturedModel> { new CapturedModel { Path = shot, IsSelected = true } },
                    IsPreview = true
                };

                // .Result blocks until the task ends. The only difference between this call and
                // the one below is the empty first argument, so the change in QR size comes from
                // that argument alone.
                var coded = ImageHandler.PassPhoto(request, "DE", "DE", "SELFUI-01").Result;
                Assert.True(coded.Success);
                Assert.Equal(new Size(266, 354), coded.Image.Size);
                Assert.Equal(new Size(115, 115), coded.QR.Size);
                // A light top-left pixel plus at least one dark pixel on the diagonal (x equal to
                // y, 0 to 114) shows the QR is really drawn, not blank or solid.
                Assert.True(coded.QR.GetPixel(0, 0).R > 200);
                Assert.Contains(Enumerable.Range(0, 115), i => coded.QR.GetPixel(i, i).R < 60);

                var uncoded = ImageHandler.PassPhoto(request, "", "DE", "SELFUI-01").Result;
                Assert.True(uncoded.Success);
                // With an empty first argument the call still succeeds, but the QR it hands back
                // is a 1x1 bitmap.
                Assert.Equal(new Size(1, 1), uncoded.QR.Size);
            }
            finally
            {
                // Runs even when an assert fails, so a failing test doesn't leave the temp JPEG
                // behind.
                File.Delete(shot);
            }
        }

        [Fact]
        public void AdjustBrightness_ZeroKeepsPixels_AmountShiftsAndClamps()
        {
            // Looked up by name among non-public static methods. Because the method is static,
            // Invoke below passes null as the instance, and each result is cast back to Bitmap.
            var adjust = typeof(ImageHandler).GetMethod("AdjustBrightness", BindingFlags.NonPublic | BindingFlags.Static);
            using var source = new Bitmap(2, 1);
            source.SetPixel(0, 0, Color.FromArgb(10, 100, 250));
            source.SetPixel(1, 0, Color.FromArgb(200, 0, 60));

            using var same = (Bitmap)adjust.Invoke(null, new object[] { source, 0 });
            using var brighter = (Bitmap)adjust.Invoke(null, new object[] { source, 20 });
            using var darker = (Bitmap)adjust.Invoke(null, new object[] { source, -20 });

            Assert.Equal(source.GetPixel(0, 0), same.GetPixel(0, 0));
            Assert.Equal(source.GetPixel(1, 0), same.GetPixel(1, 0));
            // 10 + 20 = 30 and 100 + 20 = 120, with one unit of slack either way for rounding. 250
            // + 20 would be 270, so blue is clamped at 255.
            Assert.InRange(brighter.GetPixel(0, 0).R, 29, 31);
            Assert.InRange(brighter.GetPixel(0, 0).G, 119, 121);
            Assert.Equal(255, brighter.GetPixel(0, 0).B);
            // 200 - 20 = 180 within one unit, while green 0 - 20 clamps at 0 rather than going
            // negative.
            Assert.InRange(darker.GetPixel(1, 0).R, 179, 181);
            Assert.Equal(0, darker.GetPixel(1, 0).G);
        }
    }
}
