using System.Drawing;

namespace Ixveren.AdvImageCaptureLib.Properties
{
    /// <summary>
    /// The images shown for a facial feature that was not found: blank placeholders of the default
    /// crop size.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap FaceNotFound { get { return Blank(); } }
        internal static Bitmap LeftEyeNotFound { get { return Blank(); } }
        internal static Bitmap RightEyeNotFound { get { return Blank(); } }
        internal static Bitmap NoseNotFound { get { return Blank(); } }
        internal static Bitmap MouthNotFound { get { return Blank(); } }

        private static Bitmap Blank()
        {
            Bitmap bmp = new Bitmap(100, 120);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            return bmp;
        }
    }
}
