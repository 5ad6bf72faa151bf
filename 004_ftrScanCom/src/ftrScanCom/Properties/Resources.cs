using System.Drawing;

namespace ftrScanCom.Properties
{
    /// <summary>
    /// Placeholder images for the library's pictures: blank, except the capture marks, which are
    /// plain green (accepted) and red (rejected) squares.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Hands => Filled(920, 336, Color.White);

        internal static Bitmap button_ok => Filled(24, 24, Color.Green);

        internal static Bitmap button_cancel => Filled(24, 24, Color.Red);

        internal static Bitmap imfast_logo => Filled(120, 40, Color.White);

        internal static Bitmap ixveren_logo => Filled(120, 40, Color.White);

        private static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
                graphics.Clear(color);
            return bitmap;
        }
    }
}
