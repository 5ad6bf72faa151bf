using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ftrScanCom.Utils
{
    internal static class BitmapConverter
    {
        /// <summary>
        /// Copies the bitmap into an 8 bits-per-pixel image with a grey palette; each pixel takes
        /// the nearest grey, the mean of its red, green and blue.
        /// </summary>
        internal static Image CopyToBpp(Bitmap source, int bpp)
        {
            if (bpp != 8)
                throw new ArgumentOutOfRangeException("bpp", bpp, "only 8 bits per pixel");
            int width = source.Width, height = source.Height;
            Rectangle area = new Rectangle(0, 0, width, height);
            BitmapData from = source.LockBits(area, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[width * height];
            for (int y = 0; y < height; y++)
                Marshal.Copy(from.Scan0 + y * from.Stride, pixels, y * width, width);
            source.UnlockBits(from);

            Bitmap grey = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = grey.Palette;
            for (int i = 0; i < 256; i++)
                palette.Entries[i] = Color.FromArgb(i, i, i);
            grey.Palette = palette;
            BitmapData to = grey.LockBits(area, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = pixels[y * width + x];
                    row[x] = (byte)((((p >> 16) & 0xFF) + ((p >> 8) & 0xFF) + (p & 0xFF)) / 3);
                }
                Marshal.Copy(row, 0, to.Scan0 + y * to.Stride, width);
            }
            grey.UnlockBits(to);
            return grey;
        }
    }

    /// <summary>The passbook printer's form settings (PLQ20W32 PrtSetForm); no caller sets any.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PRTFORM
    {
    }
}
