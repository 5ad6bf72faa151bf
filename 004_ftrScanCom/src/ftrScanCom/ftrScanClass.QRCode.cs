using System;
using System.Drawing;
using System.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using ZXing;

namespace ftrScanCom
{
    /// <summary>
    /// The QR code scan over the camera.
    /// </summary>
    public partial class ftrScanClass
    {
        /// <summary>
        /// Reads the frames of the camera (index 0), ten a second for at most 30 seconds, until one
        /// holds a QR code, and returns its text; empty when none was read or there is no camera (a
        /// camera that gives no frame is asked again).
        /// </summary>
        public string ScanQRCode()
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.PossibleFormats = new[] { BarcodeFormat.QR_CODE };
            reader.Options.TryHarder = true;
            try
            {
                using (Capture camera = new Capture(0))
                {
                    DateTime end = DateTime.Now.AddSeconds(30);
                    while (DateTime.Now < end)
                    {
                        using (Image<Bgr, byte> frame = camera.QueryFrame())
                        using (Bitmap bmp = frame?.ToBitmap())
                        {
                            Result result = bmp == null ? null : reader.Decode(bmp);
                            if (result != null)
                                return result.Text;
                        }
                        Thread.Sleep(100);
                    }
                }
            }
            catch (CvException)
            {
            }
            return string.Empty;
        }
    }
}
