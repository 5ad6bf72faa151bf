/*
 * Wraps a native fingerprint library reached through P/Invoke. Enroll runs a loop of capture
 * attempts. Each attempt raises status text through CaptureStatusMessage, calls CaptureFinger with
 * a 999-byte unmanaged block, and on a zero result copies isoLength bytes into IsoBuffer. Status
 * messages are uppercased and followed by DoEvents so a Windows Forms UI can repaint while the
 * caller sleeps or blocks in native code. RawToBmp turns an 8-bit grayscale buffer into a bitmap.
 */
namespace ftrScanCom.Utils
{
    using System;
    using System.Drawing;
    using ftrScanCom.Utils;
    using System.Runtime.InteropServices;
    using System.Drawing.Imaging;
    using System.Threading;

    internal class URUWrapper : IDisposable
    {
        /// <summary>
        /// Both imports bind to the native library named here, which is loaded on the first call.
        /// </summary>
        private const string UAREU_DLL = "UareU";
        
        //functions go here
        [DllImport(UAREU_DLL, EntryPoint = "getdeviceserialnumber", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int getdeviceserialnumber(IntPtr serial_number);

        /// <summary>
        /// Enroll passes a block it allocated and owns, and the length and quality values come back
        /// through the out parameters.
        /// </summary>
        [DllImport(UAREU_DLL, EntryPoint = "CaptureFinger", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
        internal static extern int CaptureFinger(int timeOut, IntPtr TemplateFingerPrint, out UInt32 isoLen, out UInt32 nNfiq);

        internal delegate void CaptureStatusMessageHandler(string message);
        internal event CaptureStatusMessageHandler CaptureStatusMessage;

        //member methods
        //Public Methods
        public URUWrapper()
        {
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// Returns true once a capture gives a template, false when every try fails.
        /// </summary>
        internal bool Enroll(int retries)
        {
            // The bound is inclusive, so retries = 2 gives three attempts, and a negative value
            // gives none and returns false.
            for (int attempt = 0; attempt <= retries; attempt++)
            {
                OnCaptureStatusMessage("PUT FINGER FOR CAPTURING");
                Thread.Sleep(2000);//give ui thread time to refresh in case of able to call again

                UInt32 nfiq = 0;
                byte[] tempBuffer = null;
                OnCaptureStatusMessage("CAPTURING FINGERPRINT");
                string stringBase64 = string.Empty;
                // Allocate some unmanaged memory to get returned data.
                IntPtr templatePtr = Marshal.AllocHGlobal(999);
                int result = 0;
                UInt32 isoLength = 0;
                try
                {
                     // Blocks until the native call returns, with 30000 passed as its time-out
                     // argument.
                     result = CaptureFinger(30000, templatePtr, out isoLength, out nfiq);

                    // Only a zero result counts as success. Any other result, or an exception
                    // before the copy, leaves tempBuffer null so the loop goes on.
                    if (result == 0)
                    {
                         // isoLength bytes are copied out of the 999-byte unmanaged block.
                         tempBuffer = new Byte[isoLength];
                         Marshal.Copy(templatePtr, tempBuffer, 0, tempBuffer.Length);

                        stringBase64 = Convert.ToBase64String(tempBuffer);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs on every path, after the copy has already read the block.
                    Marshal.FreeHGlobal(templatePtr);
                }

                // Overwritten on each attempt, so after a failed run it holds the last attempt's
                // value.
                this.NFIQ = nfiq;


                // IsoBuffer is replaced only on success, and an earlier value stays otherwise.
                if (tempBuffer != null)
                {
                    this.IsoBuffer = new byte[tempBuffer.Length];
                    System.Buffer.BlockCopy(tempBuffer, 0, IsoBuffer, 0, tempBuffer.Length);
                }

                AnsiTemplate = new Byte[1] { 0x00 };

                if (tempBuffer != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Maps -4 and -1 to fixed text and any other code to "Unknown error:" plus the number. msg
        /// is therefore never empty, and the caller then blocks for five seconds.
        /// </summary>
        private void HandleCustomError(int errorCode)
        {
            string msg = string.Empty;

            switch (errorCode)
            {
                case -4:
                    msg = "Bad Quality";
                    break;
                case -1:
                    msg = "Capture Time Out";
                    break;
                default:
                    msg = "Unknown error:" + errorCode.ToString();
                    break;
            }

            if (!string.IsNullOrEmpty(msg))
                OnCaptureStatusMessage(msg);

            Thread.Sleep(TimeSpan.FromSeconds(5));
        }

        private void OnCaptureStatusMessage(string msg)
        {
            // The null check lets a capture run with no subscribers.
            if (CaptureStatusMessage != null && CaptureStatusMessage.GetInvocationList().Length > 0)
                CaptureStatusMessage(msg.ToUpperInvariant());
            // Pumps the message queue even when no handler is attached.
            System.Windows.Forms.Application.DoEvents();//refresh ui
        }

        internal Int32 fingerIndex { get; set; }
        internal UInt32 NFIQ { get; set; }
        internal byte[] RawImage { get; set; }
        internal byte[] IsoImage { get; set; }
        internal byte[] AnsiTemplate { get; set; }
        internal byte[] IsoBuffer { get; set; }
        internal byte[] WSQImage { get; set; }
        internal string Device { get; set; }
        private Image RawToBmp(byte[] buffer, int width, int height)
        {
            if (buffer == null) return null;
            unsafe
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
                {
                    BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    for (int y = 0; y < height; y++)
                    {
                        // Rows are reached through Stride because bitmap rows may be padded past
                        // width * 4 bytes.
                        int* row = (int*)((byte*)data.Scan0 + (y * data.Stride));
                        for (int x = 0; x < width; x++)
                        {
                            // The source is read row-major without padding, so it needs at least
                            // width * height bytes. Multiplying by 0x010101 copies the gray byte
                            // into R, G and B, so 0x80 becomes 0x808080.
                            row[x] = buffer[y * width + x] * 0x010101;
                        }
                    }
                    bitmap.UnlockBits(data);
                    // Returns the 8bpp copy. The 32bpp bitmap is disposed when the using block
                    // ends.
                    return BitmapConverter.CopyToBpp(bitmap, 8);
                }
            }
        }
    }
}
