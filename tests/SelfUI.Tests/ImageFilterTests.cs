/*
 * Runs the grayscale and sepia filters on a two-pixel bitmap, pure red then white, and checks each
 * output pixel against an expected value or range.
 */
using System.Drawing;
using SelfUI.Handlers;
using Xunit;

namespace SelfUI.Tests
{
    public class ImageFilterTests
    {
        private static Bitmap RedAndWhite()
        {
            var bitmap = new Bitmap(2, 1);
            bitmap.SetPixel(0, 0, Color.FromArgb(255, 0, 0));
            bitmap.SetPixel(1, 0, Color.White);
            return bitmap;
        }

        [Fact]
        public void MakeGrayScale_WeighsChannels_WhiteStaysWhite()
        {
            using var gray = ImageHandler.MakeGrayScale(RedAndWhite());

            // Red 255 times a weight of about 0.3 gives 76 or 77, and all three channels are
            // equal.
            Assert.InRange(gray.GetPixel(0, 0).R, 76, 77);
            Assert.Equal(gray.GetPixel(0, 0).R, gray.GetPixel(0, 0).B);
            Assert.Equal(255, gray.GetPixel(1, 0).G);
        }

        [Fact]
        public void MakeSepia_AppliesMatrix_WhiteClampsTo255_255_239()
        {
            using var sepia = ImageHandler.MakeSepia(RedAndWhite());

            // The ranges fit the usual sepia weights: for red, 0.393×255≈100, 0.349×255≈89 and
            // 0.272×255≈69. For white, R and G sum past 255 and clamp, while B gives
            // 0.937×255≈239.
            Color red = sepia.GetPixel(0, 0);
            Assert.InRange(red.R, 99, 101);
            Assert.InRange(red.G, 88, 90);
            Assert.InRange(red.B, 68, 70);
            Color white = sepia.GetPixel(1, 0);
            Assert.Equal(255, white.R);
            Assert.Equal(255, white.G);
            Assert.InRange(white.B, 238, 240);
        }
    }
}
