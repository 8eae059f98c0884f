// Stand-in for AForge.Imaging.Filters (not served by any registry): the two filters the program
// calls, computing their pixels with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    /// <summary>
    /// Turns a colour image into an 8 bpp grey image: grey = cr*R + cg*G + cb*B.
    /// </summary>
    public class Grayscale
    {
        private readonly double _cr, _cg, _cb;

        public Grayscale(double cr, double cg, double cb)
        {
            _cr = cr;
            _cg = cg;
            _cb = cb;
        }

        /// <summary>
        /// Any input that LockBits can turn into 32 bpp ARGB is accepted here; AForge's Grayscale
        /// throws on formats it does not support, such as 8 bpp indexed images.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            int width = image.Width, height = image.Height;
            byte[] src = Pixels.Read(image, out int srcStride);
            var result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = result.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            result.Palette = palette;

            BitmapData data = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] dst = new byte[data.Stride * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int s = y * srcStride + x * 4;
                    double grey = _cr * src[s + 2] + _cg * src[s + 1] + _cb * src[s];
                    dst[y * data.Stride + x] = (byte)Math.Min(255, Math.Max(0, (int)grey));
                }
            }
            Marshal.Copy(dst, 0, data.Scan0, dst.Length);
            result.UnlockBits(data);
            return result;
        }
    }

    /// <summary>
    /// Sharpens with a 5x5 kernel built from a Gaussian of sigma 1.4: each pixel becomes twice
    /// itself less its Gaussian blur. Alpha is kept.
    /// </summary>
    public class GaussianSharpen
    {
        /// <summary>
        /// Size and Sigma are fixed here at AForge's defaults; the real GaussianSharpen lets both
        /// be set through its constructor and properties.
        /// </summary>
        private const int Size = 5;
        private const double Sigma = 1.4;

        public void ApplyInPlace(Bitmap image)
        {
            int width = image.Width, height = image.Height, r = Size / 2;
            double[,] kernel = new double[Size, Size];
            double sum = 0;
            for (int y = -r; y <= r; y++)
                for (int x = -r; x <= r; x++)
                    sum += kernel[y + r, x + r] = Math.Exp(-(x * x + y * y) / (2 * Sigma * Sigma));

            byte[] src = Pixels.Read(image, out int stride);
            byte[] dst = (byte[])src.Clone();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        double blur = 0;
                        for (int ky = -r; ky <= r; ky++)
                        {
                            int yy = Math.Min(height - 1, Math.Max(0, y + ky));
                            for (int kx = -r; kx <= r; kx++)
                            {
                                int xx = Math.Min(width - 1, Math.Max(0, x + kx));
                                blur += kernel[ky + r, kx + r] * src[yy * stride + xx * 4 + c];
                            }
                        }
                        int i = y * stride + x * 4 + c;
                        dst[i] = (byte)Math.Min(255, Math.Max(0, (int)Math.Round(2 * src[i] - blur / sum)));
                    }
                }
            }
            Pixels.Write(image, dst);
        }
    }

    internal static class Pixels
    {
        /// <summary>The image's pixels as 32 bpp BGRA rows.</summary>
        public static byte[] Read(Bitmap image, out int stride)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            stride = data.Stride;
            byte[] bytes = new byte[stride * image.Height];
            Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
            image.UnlockBits(data);
            return bytes;
        }

        public static void Write(Bitmap image, byte[] bytes)
        {
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
            image.UnlockBits(data);
        }
    }
}
