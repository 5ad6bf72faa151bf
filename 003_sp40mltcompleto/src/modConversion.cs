/*
 * Converts between millimetres and pixels at a given DPI with rounding, e.g. 10 mm at 300 dpi
 * gives round(3000 / 25.40005) = 118.
 */
using System;

namespace sp40_mlt_completo
{
    internal static class modConversion
    {
        private const double MILLIMETERS_PER_INCH = 25.40005d;


        public static int mmToPixel(ref int dpi, ref int mm)
        {
            return Convert.ToInt32(Math.Round(dpi * mm / MILLIMETERS_PER_INCH));
        }

        public static int PixelTomm(ref int dpi, ref int pixel)
        {
            return Convert.ToInt32(Math.Round(MILLIMETERS_PER_INCH * pixel / dpi));
        }
    }
}
