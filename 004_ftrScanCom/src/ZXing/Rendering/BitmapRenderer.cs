/*
 * Renders a BitMatrix into a 24-bit RGB bitmap: each module becomes a block of moduleWidth ×
 * moduleHeight pixels, and leftover width and height are filled with the background. For the
 * listed one-dimensional formats, a text band is cleared at the bottom and the content is drawn in
 * it. Pixels are built row by row in a managed BGR buffer that includes stride padding, then
 * copied into the locked bitmap in one Marshal.Copy. The text is drawn with Graphics only after
 * UnlockBits. Colors, resolution and font come from the properties, which the constructor sets to
 * black, white and the shared Arial font.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using ZXing.Common;
using ZXing.OneD;

namespace ZXing.Rendering
{
    /// <summary>
    /// This renderer creates a bitmap for the given <see cref="BitMatrix"/>.
    /// One-dimensional codes can get their contents drawn as text underneath the bars.
    /// </summary>
    public class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        /// <summary>
        /// Shared by all instances; null when the static constructor could not create the font.
        /// </summary>
        private static readonly Font DefaultTextFont;

        public Color Foreground { get; set; }

        public Color Background { get; set; }

        /// <summary>
        /// When only one of DpiX and DpiY is set, Render uses it for both axes; when neither is
        /// set, the bitmap keeps its default resolution.
        /// </summary>
        public float? DpiX { get; set; }

        public float? DpiY { get; set; }

        public Font TextFont { get; set; }

        static BitmapRenderer()
        {
            try
            {
                DefaultTextFont = new Font("Arial", 10f, FontStyle.Regular);
            }
            catch (Exception)
            {
                // without a default font no text is drawn underneath the barcode
            }
        }

        public BitmapRenderer()
        {
            Foreground = Color.Black;
            Background = Color.White;
            TextFont = DefaultTextFont;
        }

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public virtual Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            Font font = TextFont ?? DefaultTextFont;
            int emptyArea = 0;
            // Text is drawn only when a font exists, PureBarcode is off, the content is non-empty
            // and the format is one of the listed one-dimensional ones.
            bool outputContent = font != null
                                 && (options == null || !options.PureBarcode)
                                 && !String.IsNullOrEmpty(content)
                                 && (format == BarcodeFormat.CODE_39
                                     || format == BarcodeFormat.CODE_93
                                     || format == BarcodeFormat.CODE_128
                                     || format == BarcodeFormat.EAN_13
                                     || format == BarcodeFormat.EAN_8
                                     || format == BarcodeFormat.CODABAR
                                     || format == BarcodeFormat.ITF
                                     || format == BarcodeFormat.UPC_A
                                     || format == BarcodeFormat.UPC_E
                                     || format == BarcodeFormat.MSI
                                     || format == BarcodeFormat.PLESSEY);

            // Options can only enlarge the image; a requested Width or Height smaller than the
            // matrix is ignored.
            if (options != null)
            {
                if (options.Width > width)
                {
                    width = options.Width;
                }
                if (options.Height > height)
                {
                    height = options.Height;
                }
            }

            // size of one module in pixels
            int moduleWidth = width / matrix.Width;
            // Integer division: a 21-module-wide matrix at width 100 gets 4-pixel modules, 84
            // pixels of code and 16 background pixels on the right.
            int moduleHeight = height / matrix.Height;

            // One-dimensional codes keep separate horizontal and vertical scales, so a one-row
            // matrix drawn 50 pixels high has moduleHeight 50.
            if (moduleWidth != moduleHeight)
            {
                if (format == BarcodeFormat.QR_CODE
                    || format == BarcodeFormat.AZTEC
                    || format == BarcodeFormat.DATA_MATRIX
                    || format == BarcodeFormat.MAXICODE
                    || format == BarcodeFormat.PDF_417)
                {
                    // two-dimensional codes keep square modules
                    int module = moduleHeight < moduleWidth ? moduleHeight : moduleWidth;
                    moduleWidth = module;
                    moduleHeight = module;
                }
            }

            Bitmap image = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            float? dpiX = DpiX ?? DpiY;
            float? dpiY = DpiY ?? DpiX;
            if (dpiX.HasValue)
                image.SetResolution(dpiX.Value, dpiY.Value);

            using (Graphics graphics = Graphics.FromImage(image))
            {
                BitmapData imageData = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    // The buffer covers the full stride of every row; Format24bppRgb stores each
                    // pixel as blue, green, red bytes, hence the order of the writes below.
                    byte[] pixels = new byte[imageData.Stride * height];
                    // Stride is rounded up to a multiple of 4 bytes: width 101 needs 303 bytes, so
                    // stride is 304 and padding 1, which index skips at the end of each row.
                    int padding = imageData.Stride - (3 * width);
                    int index = 0;
                    Color color = Background;

                    for (int row = 0; row < matrix.Height; row++)
                    {
                        // Each matrix row is repeated moduleHeight times, and each module is
                        // repeated moduleWidth times across.
                        for (int scaledRow = 0; scaledRow < moduleHeight; scaledRow++)
                        {
                            for (int column = 0; column < matrix.Width; column++)
                            {
                                color = matrix[column, row] ? Foreground : Background;
                                for (int scaledColumn = 0; scaledColumn < moduleWidth; scaledColumn++)
                                {
                                    pixels[index++] = color.B;
                                    pixels[index++] = color.G;
                                    pixels[index++] = color.R;
                                }
                            }
                            // fill the rest of the line with the background
                            for (int column = moduleWidth * matrix.Width; column < width; column++)
                            {
                                pixels[index++] = Background.B;
                                pixels[index++] = Background.G;
                                pixels[index++] = Background.R;
                            }
                            index += padding;
                        }
                    }

                    // fill the remaining lines with the background
                    for (int row = moduleHeight * matrix.Height; row < height; row++)
                    {
                        for (int column = 0; column < width; column++)
                        {
                            pixels[index++] = Background.B;
                            pixels[index++] = Background.G;
                            pixels[index++] = Background.R;
                        }
                        index += padding;
                    }

                    // clear the area for the text underneath the barcode
                    if (outputContent)
                    {
                        int textHeight = font.Height;
                        // The text band is as tall as the font and is cleared over the bottom rows
                        // of the bars, so the bars lose that height; an image lower than the font
                        // gets no text.
                        emptyArea = height >= textHeight ? textHeight : 0;
                        if (emptyArea > 0)
                        {
                            // width * 3 + padding equals the stride, so this is the byte offset of
                            // the first row of the band.
                            index = (width * 3 + padding) * (height - emptyArea);
                            for (int row = height - emptyArea; row < height; row++)
                            {
                                for (int column = 0; column < width; column++)
                                {
                                    pixels[index++] = Background.B;
                                    pixels[index++] = Background.G;
                                    pixels[index++] = Background.R;
                                }
                                index += padding;
                            }
                        }
                    }

                    // The copy happens while the bits are locked, and the finally block releases
                    // the lock even if filling the buffer throws.
                    Marshal.Copy(pixels, 0, imageData.Scan0, pixels.Length);
                }
                finally
                {
                    image.UnlockBits(imageData);
                }

                if (emptyArea > 0)
                {
                    switch (format)
                    {
                        // The spaces split the digits into two groups; a full eight-digit content
                        // such as 12345670 becomes 1234   5670.
                        case BarcodeFormat.EAN_8:
                            if (content.Length < 8)
                                content = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(content);
                            content = content.Insert(4, "   ");
                            break;
                        case BarcodeFormat.EAN_13:
                            if (content.Length < 13)
                                content = OneDimensionalCodeWriter.CalculateChecksumDigitModulo10(content);
                            // Inserting at 7 before inserting at 1 keeps the second index valid:
                            // 1234567890128 becomes 1   234567   890128.
                            content = content.Insert(7, "   ");
                            content = content.Insert(1, "   ");
                            break;
                    }

                    SolidBrush brush = new SolidBrush(Foreground);
                    StringFormat drawFormat = new StringFormat { Alignment = StringAlignment.Center };
                    // x is the center of the drawn modules, not of the whole image, and y is the
                    // top of the cleared band; center alignment places the text centered under the
                    // bars.
                    graphics.DrawString(content, font, brush, moduleWidth * matrix.Width / 2, height - emptyArea, drawFormat);
                }
            }

            return image;
        }
    }
}
