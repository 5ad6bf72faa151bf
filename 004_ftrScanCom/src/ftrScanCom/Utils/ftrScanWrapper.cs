/*
 * Drives a fingerprint scanner through FutronicsWrapper. The constructor opens a device handle and
 * reads the frame size, which then sizes every raw buffer and the bitmap. Enroll waits for a
 * finger, builds an ANSI template together with the raw frame, checks NFIQ and, on success, stores
 * raw, WSQ, ANSI and ISO data. Verify matches two ANSI templates by score, and Dispose closes the
 * handle opened in the constructor.
 */
using System;
using ftrScanCom.Interop;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ftrScanCom.Utils
{
    internal class ftrScanWrapper : IDisposable
    {
        /// <summary>
        /// Filled once by ftrScanGetImageSize in the constructor; nImageSize, nWidth and nHeight
        /// drive all later buffer sizes.
        /// </summary>
        private FTRSCAN_IMAGE_SIZE imageSize;

        internal event CaptureStatusMessageHandler CaptureStatusMessage;

        private IntPtr hDevice = IntPtr.Zero;

        /// <summary>
        /// Throws when the open call returns a zero handle. The results of the option and size
        /// calls are not checked.
        /// </summary>
        internal ftrScanWrapper()
        {
            this.hDevice = FutronicsWrapper.ftrScanOpenDevice();
            if (hDevice == IntPtr.Zero) throw new InvalidOperationException("Unable to communicate with the Device");

            UInt32 value = 96;

            FutronicsWrapper.ftrScanSetOptions(hDevice, value, value);

            FutronicsWrapper.ftrScanGetImageSize(hDevice, ref imageSize);
        }
        public void Dispose()
        {
            if (hDevice != IntPtr.Zero) FutronicsWrapper.ftrScanCloseDevice(hDevice);
        }

        internal int fingerIndex { get; set; }
        internal uint NFIQ { get; set; }
        internal byte[] RawImage { get; set; }
        internal byte[] WSQImage { get; set; }
        internal String Device { get; set; }

        /// <summary>
        /// Each get allocates a fresh unmanaged block of nImageSize bytes and copies RawImage into
        /// it. The caller owns the block and must release it with FreeHGlobal; the property returns
        /// IntPtr.Zero when there is no image.
        /// </summary>
        private IntPtr RawImagePtr 
        {
            get 
            {
                if (RawImage == null) return IntPtr.Zero;

                IntPtr ptr = Marshal.AllocHGlobal(imageSize.nImageSize);
                Marshal.Copy(RawImage, 0, ptr, RawImage.Length);
                return ptr;
            }
        }
        internal byte[] IsoImage { get; set; }
        internal byte[] AnsiTemplate { get; set; }
        internal byte[] IsoBuffer { get; set; }
        internal Image Bitmap
        { 
            get 
            { 
                return RawToBmp(RawImage); 
            } 
        }
        private Image RawToBmp(byte[] buffer)
        {
            if (buffer == null) return null;

            using (Bitmap bitmap = new Bitmap(imageSize.nWidth, imageSize.nHeight,System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                unsafe
                {
                    System.Drawing.Imaging.BitmapData pixelBuffer = bitmap.LockBits(new Rectangle(0, 0, imageSize.nWidth, imageSize.nHeight), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    for (int y = 0; y < imageSize.nHeight; y++)
                    {
                        int* row = (int*)((byte*)pixelBuffer.Scan0.ToPointer() + (y * pixelBuffer.Stride));
                        for (int x = 0; x < imageSize.nWidth; x++) row[x] = buffer[(y * imageSize.nWidth) + x] * 0x010101;

                    }
                    bitmap.UnlockBits(pixelBuffer);

                    return BitmapConverter.CopyToBpp(bitmap, 8);
                }
            }
        }
        /// <summary>
        /// Makes retries + 1 attempts. RawImage is allocated up front, so after a failed enrollment
        /// it is a zero-filled array rather than null, and Bitmap then yields a black image instead
        /// of null.
        /// </summary>
        internal bool Enroll(int retries)
        {
            RawImage = new byte[imageSize.nImageSize];

            for (int i = 0; i <= retries; ++i)
            {
                OnCaptureStatusMessage("PUT FINGER FOR CAPTURING");
                Thread.Sleep(2000);

                FutronicsWrapper.ftrScanSetDiodesStatus(hDevice, 0x00, 0xFF);

                // Presence is checked once per attempt, not polled; an absent finger reports -1
                // and moves on to the next attempt after the 5 s wait.
                if (FutronicsWrapper.ftrScanIsFingerPresent(hDevice, IntPtr.Zero))
                {
                    OnCaptureStatusMessage("CAPTURING FINGERPRINT");
                    FutronicsWrapper.ftrScanSetDiodesStatus(hDevice, 0xFF, 0x00);

                    var pBufferRawImage = Marshal.AllocHGlobal(imageSize.nImageSize);

                    // The template buffer holds 2048 bytes; templateSize receives the length
                    // actually written.
                    var pBufferTemplate = Marshal.AllocHGlobal(2048);
                    int templateSize = 0;

                    uint iQuality = 0;
                    bool isMoving = false;

                    // This one call both captures the frame into pBufferRawImage and writes the
                    // ANSI template. On failure both buffers are freed here before continue, and
                    // the message shown is the "movable" text for -2.
                    bool ret = FutronicsWrapper.ftrAnsiSdkCreateTemplate(hDevice, 0, pBufferRawImage, pBufferTemplate, ref templateSize);
                    if (!ret)
                    {
                        Marshal.FreeHGlobal(pBufferRawImage);
                        Marshal.FreeHGlobal(pBufferTemplate);
                        HandleCustomError(-2);
                        continue;
                    }

                    // NFIQ is computed on the frame just captured. If the call fails, -3 is
                    // reported, which HandleCustomError has no case for, so the user sees "Unknown
                    // error:-3".
                    bool isGood = FutronicsWrapper.ftrMathScanFrameNfIQ(hDevice, pBufferRawImage, IntPtr.Zero, out iQuality, out isMoving);
                    if (isGood)
                    {
                        if (iQuality > 0 && iQuality < 3)
                        {
                            Marshal.Copy(pBufferRawImage, RawImage, 0, imageSize.nImageSize);
                            // Fixed temp file names, so earlier output is deleted first; otherwise
                            // a stale .wsq from a prior capture could be read back.
                            string path = System.IO.Path.GetTempPath() + "1.raw";
                            string wsqPath = path.Replace(".raw", ".wsq");

                            if (System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);
                            }

                            if (System.IO.File.Exists(wsqPath))
                            {
                                System.IO.File.Delete(wsqPath);
                            }

                            if (RawImage != null)
                            {

                                System.IO.File.WriteAllBytes(path, RawImage);
                                ConvertRawToWsq(path);

                                if (System.IO.File.Exists(wsqPath))
                                {
                                    WSQImage = System.IO.File.ReadAllBytes(wsqPath);
                                }
                            }

                            // The template is copied out before anything is freed.
                            // GenerateIsoTemplate reads pBufferTemplate, so it must run before
                            // that buffer is released.
                            NFIQ = iQuality;
                            AnsiTemplate = new byte[templateSize];
                            Marshal.Copy(pBufferTemplate, AnsiTemplate, 0, templateSize);
                            if (pBufferRawImage != IntPtr.Zero) Marshal.FreeHGlobal(pBufferRawImage);
                            GenerateIsoTemplate(pBufferTemplate, templateSize);
                            Marshal.FreeHGlobal(pBufferTemplate);
                            return true;
                        }
                        else
                        {
                            HandleCustomError(-4);
                        }
                    }
                    else
                    {
                        HandleCustomError(-3);
                    }
                    // Reached only on the quality or NFIQ failure paths, which still own both
                    // buffers.
                    Marshal.FreeHGlobal(pBufferRawImage);
                    Marshal.FreeHGlobal(pBufferTemplate);
                }
                else
                {
                    HandleCustomError(-1);
                }
            }

            return false;
        }

        /// <summary>
        /// Maps NFIQ 1 to 5 onto 100 down to 20 in steps of 20; any other value gives 0.
        /// </summary>
        private int GetQualityValue(uint quality )
        {
            switch (quality)
            {
                case 1:
                    return 100;
                case 2:
                    return 80;
                case 3:
                    return 60;
                case 4:
                    return 40;
                case 5:
                    return 20;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// templateLength goes in as the ANSI length and comes back as the ISO length, which sizes
        /// IsoBuffer. The ISO output buffer holds 1024 bytes.
        /// </summary>
        private void GenerateIsoTemplate(IntPtr pBufferTemplate, int templateLength)
        {
            var pBufferTemplateIso = Marshal.AllocHGlobal(1024);
            FutronicsWrapper.ftrAnsiSdkConvertAnsiTemplateToIso(pBufferTemplate, pBufferTemplateIso, ref templateLength);
            IsoBuffer = new byte[templateLength];
            Marshal.Copy(pBufferTemplateIso, IsoBuffer, 0, templateLength);
            Marshal.FreeHGlobal(pBufferTemplateIso);

        }

        /// <summary>
        /// Maps -1, -2 and -4 to fixed text and any other code to "Unknown error:" plus the code;
        /// every call sends a message and then blocks for 5 s.
        /// </summary>
        private void HandleCustomError(int errorCode)
        {
            string errMessage = string.Empty;

            switch (errorCode)
            {
                case -1:
                    errMessage = "Finger print is not present";
                    break;
                case -2:
                    errMessage = "Finger is movable. Repeat the scan process";
                    break;
                case -4:
                    errMessage = "Bad Quality";
                    break;
                default:
                    errMessage = "Unknown error:" + errorCode.ToString();
                    break;
            }

            if (!string.IsNullOrEmpty(errMessage))
                OnCaptureStatusMessage(errMessage);

            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Reads the scanner's last error code and maps three known codes to text, reporting
        /// anything else as unknown; like HandleCustomError, it blocks for 5 s.
        /// </summary>
        private void HandleError()
        {
            string errMessage = string.Empty;
            uint error = FutronicsWrapper.ftrScanGetLastError();
            switch (error)
            {
                case FutronicsWrapper.FTR_ERROR_EMPTY_FRAME:
                    errMessage = "Fingerprint is not present";
                    break;
                case FutronicsWrapper.FTR_ERROR_MOVABLE_FINGER:
                    errMessage = "Finger is movable. Repeat the scan process";
                    break;
                case FutronicsWrapper.FTR_ERROR_NO_FRAME:
                    errMessage = "Fake finger detected";
                    break;
                default:
                    errMessage = "Unknown error:" + error.ToString();
                    break;
            }

            if (!string.IsNullOrEmpty(errMessage))
                OnCaptureStatusMessage(errMessage);

            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Text is upper-cased before raising the event, and DoEvents keeps the UI pumping while
        /// Enroll sleeps on the calling thread.
        /// </summary>
        private void OnCaptureStatusMessage(string msg)
        {
            if (CaptureStatusMessage != null && CaptureStatusMessage.GetInvocationList().Length > 0)
                CaptureStatusMessage(msg.ToUpperInvariant());
            Application.DoEvents();
        }

        /// <summary>
        /// Copies both templates into unmanaged memory, matches them, frees both blocks and reports
        /// the score. It returns true only for a score above 93, so 93 gives false and 93.5 gives
        /// true. A null template throws at its Length.
        /// </summary>
        internal bool Verify(byte[] probeTemplate, byte[] galleryTemplate)
        {
            float falseacceptRate = 0;
            IntPtr probeTemplatePointer = Marshal.AllocHGlobal(probeTemplate.Length);
            IntPtr galleryTemplatePointer = Marshal.AllocHGlobal(galleryTemplate.Length);

            Marshal.Copy(probeTemplate, 0, probeTemplatePointer, probeTemplate.Length);
            Marshal.Copy(galleryTemplate, 0, galleryTemplatePointer, galleryTemplate.Length);

            bool ret = FutronicsWrapper.ftrAnsiSdkMatchTemplates(probeTemplatePointer, galleryTemplatePointer, ref falseacceptRate);

            Marshal.FreeHGlobal(probeTemplatePointer);
            Marshal.FreeHGlobal(galleryTemplatePointer);
            OnCaptureStatusMessage("Verification Score: " + falseacceptRate);
            return falseacceptRate > 93;
        }

        /// <summary>
        /// Same cwsq run as in MorphoScanWrapper, but Device is set to "Futronics", so the width
        /// and height come from the enum members of that name and Enum.Parse throws if those
        /// members are missing.
        /// </summary>
        internal void ConvertRawToWsq(string rawfile)
        {
            Device = "Futronics";
            string dllDirName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string exePath = System.IO.Path.Combine(System.IO.Path.Combine(dllDirName, "ReferredDlls"), "cwsq.exe");
            //exec cwsq.exe xxx.raw -raw_in 256,400,8,500  

            string arguments = string.Format("2.25 wsq \"{0}\" -raw_in {1},{2},8,500", rawfile, (int)(Enum.Parse(typeof(DeviceWidth), Device)), (int)(Enum.Parse(typeof(DeviceHeight), Device)));
            ProcessStartInfo processStartInfo = new ProcessStartInfo(exePath, arguments);
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.RedirectStandardError = true;
            processStartInfo.RedirectStandardOutput = true;
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = processStartInfo;
            p.Start();
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
        }

    }
}
