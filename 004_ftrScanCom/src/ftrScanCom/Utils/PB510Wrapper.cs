/*
 * Wraps a native fingerprint library for capture. Each operation first pushes the wrapper's
 * settings properties (log, encryption, session, time stamp, window title, GUI flag) into the
 * library, then triggers a capture with GetFeature, then reads the results back through
 * pointer-returning calls into the same properties. Enroll repeats this until the quality value is
 * acceptable or the attempts run out, reporting progress through the CaptureStatusMessage event.
 * Any exception during a native sequence sets the error code to -11 and is rethrown as a plain
 * Exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using MasterBioWraper;
using System.Threading;
using System.Windows.Forms;
using Wsqpverify;


namespace ftrScanCom.Utils
{
    /// <summary>
    /// Dispose releases nothing, because the wrapper keeps no native handle; all of its state lives
    /// in managed properties.
    /// </summary>
    public class PB510Wrapper : IDisposable
    {
        /// <summary>
        /// The string-returning entry points give an IntPtr that is read with
        /// Marshal.PtrToStringAnsi, and the wrapper never frees that memory.
        /// </summary>
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Feature();
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EnableLog(int iEnableLog);
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int NFIQValue();
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr VersionNumber();
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr StringImage();
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetFeature(string UserID, int iFingerID);
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetFeatureAccrual(string UserID, int iFingerID);
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SessionID(string cSessionID);
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void TimeStamp(string cTimeStamp);
        [DllImport("BIOM_API.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EnableEncryption(int blIsEncryptionRequired);
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern void WindowTitle(string strWindowTitle);
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern void IsGUIRequired(bool GUIRequired);
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetBMPImageData();
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern int IsScannerConnected();
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr SerialNumber();
        [DllImport("BIOM_API.DLL", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ErrorCode();

        #region private fields

        private string strFeature = string.Empty;
        private int iEnableLog = 0;
        private string strVersionNumber = string.Empty;
        private string strSerialNum = string.Empty;
        private string strStringImage = string.Empty;
        private string strSessionID = string.Empty;
        private string strTimeStamp = string.Empty;
        /// <summary>
        /// Held as an int rather than a bool because EnableEncryption takes an int.
        /// </summary>
        private int blIsEncryptionRequired = 0;
        private string strWindowTitle = string.Empty;
        private string strBMPImage = string.Empty;
        private bool blGuiRequired = false;
        /// <summary>
        /// Stays -1 until a native call stores a code; the catch blocks overwrite it with -11.
        /// </summary>
        private int iErrCode = -1;

        #endregion


        #region public properties

        public string NFeature
        {
            get { return strFeature; }
            set { strFeature = value; }
        }
        public string SerialNum
        {
            get { return strSerialNum; }
            set { strSerialNum = value; }
        }

        public int NEnableLog
        {
            get { return iEnableLog; }
            set { iEnableLog = value; }
        }
        public string NVersionNumber
        {
            get { return strVersionNumber; }
            set { strVersionNumber = value; }
        }
        public string NStringImage
        {
            get { return strStringImage; }
            set { strStringImage = value; }
        }
        public string NSessionID
        {
            get { return strSessionID; }
            set { strSessionID = value; }
        }
        public string NTimeStamp
        {
            get { return strTimeStamp; }
            set { strTimeStamp = value; }
        }
        public int NEnableEncryption
        {
            get { return blIsEncryptionRequired; }
            set { blIsEncryptionRequired = value; }
        }
        public string NWindowTitle
        {
            get { return strWindowTitle; }
            set { strWindowTitle = value; }
        }
        /// <summary>
        /// Filled only by a successful Enroll, from the string that GetBMPImageData returns.
        /// </summary>
        public string NGetBMPImage
        {
            get { return strBMPImage; }
            set { strBMPImage = value; }
        }
        public bool NGUIRequired
        {
            get { return blGuiRequired; }
            set { blGuiRequired = value; }
        }
        public int NErrorcode
        {
            get { return iErrCode; }
            set { iErrCode = value; }
        }


        internal int fingerIndex { get; set; }
        /// <summary>
        /// Convert.ToUInt32 throws OverflowException on a negative quality value, so such a value
        /// ends in the -11 catch path.
        /// </summary>
        internal uint NFIQ { get; set; }
        internal byte[] RawImage { get; set; }
        internal byte[] IsoImage { get; set; }
        internal byte[] AnsiTemplate { get; set; }
        internal byte[] IsoBuffer { get; set; }
        internal byte[] WSQImage { get; set; }
        internal string Device { get; set; }

        #endregion


        #region event handlers

        /// <summary>
        /// Handlers receive every message upper-cased by OnCaptureStatusMessage.
        /// </summary>
        internal delegate void CaptureStatusMessageHandler(string message);
        internal event CaptureStatusMessageHandler CaptureStatusMessage;

        #endregion


        #region public methods

        public void Dispose()
        {
        }

        /// <summary>
        /// Makes retries + 1 attempts, because tryCount is incremented before the work and the loop
        /// runs while tryCount &lt;= retries. For example, retries = 2 gives three attempts, each
        /// with a 2-second pause. A negative value makes no attempt and returns false. An exception
        /// does not count as a failed attempt; it leaves the loop at once.
        /// </summary>
        internal bool Enroll(int retries)
        {

            int returnCode = 0;
            int captureCount = 0;
            int tryCount = 0;
            bool res = false;

            while (tryCount <= retries)
            {
                tryCount++;

                OnCaptureStatusMessage("PUT FINGER FOR CAPTURING");
                // Blocks the calling thread. The preceding DoEvents lets the UI show the prompt
                // before the pause.
                Thread.Sleep(2000);

                byte[] isoFmdTemplate = null, ansiFmdTemplate = null;

                OnCaptureStatusMessage("CAPTURING FINGERPRINT");

                try
                {
                    // The settings are re-sent on every attempt, and always before GetFeature, so
                    // the capture uses the current property values.
                    EnableLog(NEnableLog);
                    EnableEncryption(NEnableEncryption);
                    SessionID(NSessionID);
                    TimeStamp(NTimeStamp);
                    WindowTitle(NWindowTitle);
                    IsGUIRequired(NGUIRequired);
                    GetFeature("FP", 0);
                    // The quality value is read only after GetFeature has run, and NFIQ keeps the
                    // value even when the attempt is rejected.
                    int result = NFIQValue();
                    NFIQ = Convert.ToUInt32(result);


                    // Only a quality value of 1 or 2 refreshes the feature, image, serial number
                    // and error code and ends the retries with true.
                    if ((result > 0) && (result < 3))
                    {
                        NFeature = Marshal.PtrToStringAnsi(Feature());
                        // FromBase64String throws FormatException on text that is not Base64. If
                        // the pointer is null, the null string makes it throw
                        // ArgumentNullException. Either way the -11 catch path runs.
                        IsoBuffer = Convert.FromBase64String(NFeature);
                        NGetBMPImage = Marshal.PtrToStringAnsi(GetBMPImageData());
                        SerialNum = Marshal.PtrToStringAnsi(SerialNumber());
                        NErrorcode = ErrorCode();
                        res = true;
                        AnsiTemplate = new byte[1];
                        break;
                    }



                }
                catch (Exception ex)
                {
                    // The original exception type is lost: only its ToString text survives as the
                    // new message.
                    NErrorcode = -11;
                    throw new Exception(ex.ToString());
                }
            }
            return res;
        }

        /// <summary>
        /// Any code other than -4 or -1 produces "Unknown error:" plus the code. The message is
        /// therefore never empty and is always sent before the fixed 5-second block.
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
                    msg = "Unknown error:" + errorCode;
                    break;
            }

            if (!string.IsNullOrEmpty(msg)) OnCaptureStatusMessage(msg);

            Thread.Sleep(TimeSpan.FromSeconds(5));
        }

        private void OnCaptureStatusMessage(string msg)
        {
            // The null check guards the case where no handler is attached, so raising the event
            // then does nothing.
            if (CaptureStatusMessage != null && CaptureStatusMessage.GetInvocationList().Length > 0)
                CaptureStatusMessage(msg.ToUpperInvariant());

            // Pumps pending window messages, so UI handlers can repaint even though the callers
            // then sleep on the same thread.
            Application.DoEvents();
        }

        /// <summary>
        /// Expects one grey byte per pixel, row by row, with width * height bytes. A shorter buffer
        /// throws IndexOutOfRangeException, and a null buffer returns null.
        /// </summary>
        private unsafe Image RawToBmp(byte[] buffer, int width, int height)
        {
            if (buffer == null) return null;
            using (var rawImage = new Bitmap(width, height, PixelFormat.Format32bppRgb))
            {
                var bits = rawImage.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, rawImage.PixelFormat);

                for (int y = 0; y < height; y++)
                {
                    // Each row start uses Stride rather than width * 4, so any row padding in the
                    // bitmap is respected.
                    int* row = (int*)((byte*)bits.Scan0.ToPointer() + (y * bits.Stride));

                    for (int x = 0; x < width; x++)
                    {
                        // The grey byte goes into the red, green and blue bytes of the pixel.
                        row[x] = buffer[y * width + x] * 0x010101;
                    }
                }

                rawImage.UnlockBits(bits);
                // The 32-bit bitmap is disposed by the using block, so the returned 8-bit copy is
                // a separate image owned by the caller.
                return BitmapConverter.CopyToBpp(rawImage, 8);
            }
        }
        #endregion


        /// <summary>
        /// Runs the same settings sequence as Enroll but calls GetFeature with "PF". It then stores
        /// the serial number and error code and returns the refreshed SerialNum.
        /// </summary>
        public string GetSerialNumber()
        {
            try
            {
                EnableLog(NEnableLog);
                EnableEncryption(NEnableEncryption);
                SessionID(NSessionID);
                TimeStamp(NTimeStamp);
                WindowTitle(NWindowTitle);
                IsGUIRequired(NGUIRequired);
                GetFeature("PF", 0);
                SerialNum = Marshal.PtrToStringAnsi(SerialNumber());
                NErrorcode = ErrorCode();
            }
            catch (Exception ex)
            {
                NErrorcode = -11;
                throw new Exception(ex.ToString());
            }
            return SerialNum;
        }

        /// <summary>
        /// Returns the library's raw result and also stores it in NErrorcode, replacing any earlier
        /// error code.
        /// </summary>
        public int NIsScannerConnected()
        {
            try
            {
                NErrorcode =IsScannerConnected();
            }
            catch (Exception ex)
            {
                NErrorcode = -11;
                throw new Exception(ex.ToString());
            }
            return NErrorcode;
        }

    }
}
