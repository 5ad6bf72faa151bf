/*
 * Drives a USB fingerprint scanner through the native MorphoWrapper calls. The constructor opens
 * and initialises the device. Enroll then captures with retries, scores each frame with comp_snfiq
 * and, on an accepted frame, fills RawImage, IsoBuffer, WSQImage, NFIQ and AnsiTemplate for the
 * caller to read afterwards, with Bitmap built from RawImage. Status text goes out through
 * CaptureStatusMessage, and the WSQ image comes from running cwsq.exe on a temporary raw file.
 */
using System;
using System.Text;
using ftrScanCom.Interop;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ftrScanCom.Utils
{
    internal class MorphoScanWrapper : IDisposable
    {
        internal event CaptureStatusMessageHandler CaptureStatusMessage;

        /// <summary>
        /// Enroll and Bitmap both use this 256x400 size; cwsq takes its dimensions from the
        /// DeviceWidth/DeviceHeight enums instead.
        /// </summary>
        private Size imageSize = new Size(256, 400);

        public MorphoScanWrapper()
        {
            // This result is overwritten, so only the USB initialise call decides whether
            // construction succeeds.
            int ret = MorphoWrapper.OpenDevice(-1); 
            StringBuilder strDevName = new StringBuilder(10);
            
            ret = MorphoWrapper.IntializeUSBDevice(0, strDevName);
            
            if (ret != 100) //SUCCESS
            {
                throw new InvalidOperationException("Unable to communicate with the Device");
            }           
           
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Makes retries + 1 attempts (retries = 2 gives three) and returns true on the first frame
        /// scoring NFIQ 1 or 2. Each failed attempt reports a message and waits 5 s in
        /// HandleCustomError. Every attempt re-reads the device name and reopens the USB device
        /// before capturing.
        /// </summary>
        internal bool Enroll(int retries)
        {
            int ret;

            for (int i = 0; i <= retries; ++i)
            {
                OnCaptureStatusMessage("PUT FINGER FOR CAPTURING");
                Thread.Sleep(2000);

                byte[] RawBuff = null;
                byte[] IsoBuff = null;

                //MORPHO'S SDK  CODE                                               
                
                 OnCaptureStatusMessage("CAPTURING FINGERPRINT");

                //CURRENTLY NO NEED TO GET BUSNUMBER AND BUSADDRESS FOR MORPHO DEVICE       
                StringBuilder  strDevName = new StringBuilder(100);
                StringBuilder  strSerialNumber = new StringBuilder(100);
                ret = MorphoWrapper.GetUSBDeviceName(0, strDevName, strSerialNumber);
                ret = MorphoWrapper.OpenUSBDevice(0, strDevName);

               // FPCaptureEnrolment writes the real lengths back through size and rawLength, and
               // only that many bytes are copied out of each buffer.
               IntPtr pIsoImg1 = Marshal.AllocHGlobal(1024);
               int   size = 0;
          
               // 256 * 400 * 2 = 204800 bytes for the raw frame.
               IntPtr pRaw = Marshal.AllocHGlobal(imageSize.Width*imageSize.Height*2);
               int  rawLength = 0;
               ret = MorphoWrapper.FPCaptureEnrolment(pIsoImg1, ref size, pRaw, ref rawLength);


               IsoBuff = new byte[size];
               Marshal.Copy(pIsoImg1, IsoBuff, 0, size);
               Marshal.FreeHGlobal(pIsoImg1);

               RawBuff = new byte[rawLength];
               Marshal.Copy(pRaw, RawBuff, 0, rawLength);

                if (ret == 100 && RawBuff != null)
                {                   

                    int nfiq = 0;
                    float confidence = 0.0f;
                    int ret2 = MorphoWrapper.comp_snfiq(ref nfiq, ref confidence, pRaw, imageSize.Width, imageSize.Height, 8, -1);
                    
                    // Only NFIQ 1 and 2 pass; 0 or anything from 3 up is reported as Bad Quality.
                    if (nfiq > 0 && nfiq < 3)
                    {
                        Marshal.FreeHGlobal(pRaw);
                        RawImage = new Byte[rawLength];
                        // The temp names are fixed (ftrScanWrapper uses the same ones), so
                        // leftovers are deleted first; otherwise a stale .wsq could be read back
                        // when cwsq produces nothing.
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

                            System.IO.File.WriteAllBytes(path, RawBuff);
                            ConvertRawToWsq(path);

                            if (System.IO.File.Exists(wsqPath))
                            {
                                WSQImage = System.IO.File.ReadAllBytes(wsqPath);
                            }
                        }



                        // RawImage was sized to rawLength above, so the copy fills it exactly.
                        // AnsiTemplate gets a one-byte array because this path yields only raw and
                        // ISO data.
                        Buffer.BlockCopy(RawBuff, 0, RawImage, 0, RawBuff.Length);
                        NFIQ = Convert.ToUInt32(nfiq);
                        IsoBuffer = new Byte[IsoBuff.Length];
                        Buffer.BlockCopy(IsoBuff, 0, IsoBuffer, 0, IsoBuff.Length);
                        AnsiTemplate = new byte[1];
                        return true;
                    }
                    else
                    {
                        HandleCustomError(-4);
                    }
                }
                else if (ret == BioSdk710_CSD200_CS2008.CSD200APICodes.ERROR_TIMEOUT)
                {
                    HandleCustomError(-1);
                }
                else
                {
                    HandleCustomError(ret);
                }
            }

            return false;
        }
        /// <summary>
        /// Maps -1 and -4 to fixed text and any other code to "Unknown error:" plus the code. The
        /// message is never empty, so it is always sent, and every call blocks for 5 s.
        /// </summary>
        private void HandleCustomError(int errorCode)
        {
            string errMessage = string.Empty;

            switch (errorCode)
            {
                case -1:
                    errMessage = "Capture Time Out";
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
        /// Text is upper-cased before raising the event. DoEvents lets the UI pump messages, since
        /// Enroll blocks the calling thread with Sleep.
        /// </summary>
        private void OnCaptureStatusMessage(string msg)
        {
            if (CaptureStatusMessage != null && CaptureStatusMessage.GetInvocationList().Length > 0)
                CaptureStatusMessage(msg.ToUpperInvariant());
            Application.DoEvents();
        }

        internal int fingerIndex { get; set; }
        internal uint NFIQ { get; set; }
        internal byte[] RawImage { get; set; }
        internal byte[] IsoImage { get; set; }
        internal byte[] AnsiTemplate { get; set; }
        internal byte[] IsoBuffer { get; set; }
        internal byte[] WSQImage { get; set; }
        
        internal String Device { get; set; }
        /// <summary>
        /// Rebuilt from RawImage on every get; null until a capture has succeeded.
        /// </summary>
        internal Image Bitmap { 
            get 
            {
                return RawToBmp(RawImage, imageSize.Width, imageSize.Height); 
            } 
        }

        /// <summary>
        /// Each byte becomes a gray pixel by multiplying it by 0x010101 into R, G and B (e.g. 0x80
        /// gives 0x808080), reading width*height bytes. The result is the output of
        /// BitmapConverter.CopyToBpp at 8 bpp, and the 32-bit working bitmap is disposed when the
        /// using block ends.
        /// </summary>
        private Image RawToBmp(byte[] buffer, int width, int height)
        {
            if (buffer == null) return null;

            using (Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
            {
                unsafe
                {
                    System.Drawing.Imaging.BitmapData pixelBuffer = bitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
                    for (int y = 0; y < height; y++)
                    {
                        int* row = (int*)((byte*)pixelBuffer.Scan0.ToPointer() + (y * pixelBuffer.Stride));
                        for (int x = 0; x < width; x++) row[x] = buffer[(y * width) + x] * 0x010101;

                    }
                    bitmap.UnlockBits(pixelBuffer);

                    return BitmapConverter.CopyToBpp(bitmap, 8);
                }
            }
        }
        /// <summary>
        /// Runs cwsq.exe from ReferredDlls beside this assembly and blocks until it exits. Stdout
        /// is drained before WaitForExit so a full pipe cannot stall the child. Enroll expects the
        /// output next to the input with a .wsq extension.
        /// </summary>
        internal void ConvertRawToWsq(string rawfile)
        {
            // Enum.Parse throws ArgumentException if DeviceWidth or DeviceHeight has no member
            // with this name.
            Device = "Morpho";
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
