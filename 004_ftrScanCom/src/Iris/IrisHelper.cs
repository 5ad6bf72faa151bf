/*
 * Drives an iris camera through the Iddk2000 SDK. OpenDevice creates the SDK wrapper, forces USB
 * communication, opens the first scanned device and records whether it is binocular; it must run
 * before any other member that uses apis. CaptureIris initializes the camera and polls a
 * quality-checked capture until it is accepted, times out or gives up. It then returns the
 * accepted ISO image as Base64, obtained through GetResultISOImage. Failed SDK calls go to
 * HandleError, which works on the shared errorLevel and sleep flags, and ResetErrorLevel clears
 * that state after a success. The other methods turn raw buffers into grayscale bitmaps, resize
 * images and format bytes as hex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Iddk2000DotNet;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

namespace Iris
{
    class IrisHelper
    {
        /// <summary>
        /// SDK wrapper that stays null until OpenDevice assigns it, so every method that calls into
        /// it depends on OpenDevice having run first.
        /// </summary>
        private Iddk2000APIs apis = null;
        /// <summary>
        /// The value -1 means no recovery escalation is under way; ResetErrorLevel restores it
        /// after a successful call, and HandleError sets it while the device is marked as sleeping.
        /// </summary>
        private int errorLevel = -1;
        private bool deviceSleep = false;
        /// <summary>
        /// Set from the device info after a successful open; true for a binocular unit.
        /// </summary>
        private bool isBino = false;
        private bool deviceDeepSleep = false;
        private bool isUsbDevice = false;

        /// <summary>
        /// Clears the error state only on Success, so callers can pass any result without checking
        /// it first; a failure leaves errorLevel and both sleep flags as they were.
        /// </summary>
        private void ResetErrorLevel(IddkResult result)
        {
            if (result == IddkResult.Success)
            {
                this.errorLevel = -1;
                if (this.deviceSleep == true)
                    this.deviceSleep = false;
                if (this.deviceDeepSleep == true)
                    this.deviceDeepSleep = false;
            }
        }

        /// <summary>
        /// Closes the device opened by OpenDevice; a failed close is passed to HandleError instead
        /// of being thrown, and the caller gets no return value either way.
        /// </summary>
        public void FinalizeDevice()
        {
            IddkResult errCode = IddkResult.Success;
            if (IddkResult.Success == (errCode = this.apis.CloseDevice()))
            {
                       return;
            }
            else
            {
                HandleError(errCode);
                return;
            }
        }


        /// <summary>
        /// Captures an iris and returns the accepted ISO image as Base64.
        /// </summary>
        /// <param name="defaultParam">Indicates whether use the default capture parameters or not</param>
        /// <param name="multiple"></param>
        public string CaptureIris(bool defaultParam, bool multiple, bool processResult)
        {
            // Stays null unless an accepted capture yields an ISO image, so null is the result of
            // every failure path, of a capture that ends without acceptance, and of any call with
            // processResult false.
            string strIrisbase64 = null ;
            List<IddkImage> irisData = new List<IddkImage>();
            IddkCaptureMode captureMode = IddkCaptureMode.Normal;
            IddkQualityMode qualityMode = IddkQualityMode.Lowest;
            IddkEyeSubtype eye = IddkEyeSubtype.Ignored;
            // Preview streaming starts on and is switched off for the rest of the call the first
            // time the stream reports XCAP_TIMEOUT.
            bool showPreview = true;
            bool detectSmile = true;
            int captureDistance = (int)IddkDistance.Medium;

            IddkResult result = IddkResult.Success;
            IddkCaptureStatus captureState = IddkCaptureStatus.Ready;
            bool loop = true;
            IddkInteger serialNumber = new IddkInteger();
            IddkInteger version = new IddkInteger();

            // Counts polls whose status is none of DesertIris, SuccessAccepted or XCapTimeout2;
            // once it passes 300 the poll loop ends.
            int nDesertPeriod = 0;
            bool recognized_iris = false;

            int recomm = -1;

            IddkDeviceConfig deviceConfig = new IddkDeviceConfig();

            List<IddkIrisQuality> qualities = new List<IddkIrisQuality>();

          

            // The camera must be initialized before StartCapture; if this fails nothing has been
            // started yet, so the method returns without deinitializing.
            result = apis.InitCamera(serialNumber, version);
            if (result != IddkResult.Success)
            {
                HandleError(result);
                return strIrisbase64;
            }

            do
            {               

                // Per-pass state is reset at the top of each pass.
                nDesertPeriod = 0;
                loop = true;
                recognized_iris = false;

                // QualityCheck mode has the SDK judge the image during capture; the status polled
                // below reports whether it was accepted.
                result = apis.StartCapture(captureMode, captureDistance,
            qualityMode, IddkCaptureOperationMode.QualityCheck, eye, detectSmile, null, null);


                if (result != IddkResult.Success)
                {
                    HandleError(result);
                    // From here on, every early exit deinitializes the camera before returning
                    // null.
                    apis.DeinitCamera();
                    return strIrisbase64;
                }

                while (loop)
                {
                    if (showPreview == true)
                    {
                        // A successful stream call also supplies captureState; otherwise the state
                        // is read with GetCaptureStatus. Any other stream error stays in result
                        // and ends the loop through HandleError below.
                        result = apis.GetStreamImage(irisData, out captureState);
                        if (result == IddkResult.Success)
                        {
                        }
                        else if (result == IddkResult.XCAP_TIMEOUT)
                        {
                            showPreview = false;
                            result = apis.GetCaptureStatus(out captureState);
                        }
                        else if (result == IddkResult.IMG_NOTREADY)
                        {
                            result = apis.GetCaptureStatus(out captureState);
                        }

                    }
                    else
                    {
                        result = apis.GetCaptureStatus(out captureState);
                    }

                    if (result == IddkResult.Success)
                    {
                        // DesertIris only sets recognized_iris and does not count toward the
                        // 300-poll limit.
                        if (captureState == IddkCaptureStatus.DesertIris)
                        {
                            if (recognized_iris == false)
                            {
                                recognized_iris = true;
                            }

                        }
                        else if (captureState == IddkCaptureStatus.SuccessAccepted)
                        {
                            loop = false;
                        }
                        else if (captureState == IddkCaptureStatus.XCapTimeout2)
                        {
                            loop = false;
                        }
                        else
                        {
                            // Any other status counts as one idle poll: the 301st such poll makes
                            // nDesertPeriod 301, and 301 > 300 ends the loop.
                            nDesertPeriod++;
                            if (nDesertPeriod > 300)
                            {
                                loop = false;
                            }
                        }
                    }
                    else
                    {
                        // A polling failure ends the loop, but the capture is still stopped below
                        // and captureState keeps its last value.
                        HandleError(result);
                        loop = false;
                    }
                }

                // StopCapture runs however the loop ended, and before the quality and image
                // results are read.
                result = apis.StopCapture();
                if (result != IddkResult.Success)
                {
                    HandleError(result);
                    apis.DeinitCamera();
                    ResetErrorLevel(result);
                    return strIrisbase64;
                }

                // The two-image results are accepted like Success, as in GetResultISOImage; any
                // other code aborts with null.
                result = apis.GetResultQuality(qualities);
                if (result == IddkResult.Success)
                {
                }
                else if (result == IddkResult.IMG_2IMAGES_MERGED
                || result == IddkResult.IMG_2IMAGES_INPUT)
                {
                }
                else
                {
                    HandleError(result);
                    apis.DeinitCamera();
                    ResetErrorLevel(result);
                    return strIrisbase64;
                }


                // Only an accepted capture is converted, so a timed-out or abandoned capture
                // returns null even when processResult is true.
                if (processResult == true && captureState == IddkCaptureStatus.SuccessAccepted)
                {
                    byte[] isoImage = GetResultISOImage();
                    if (isoImage != null)
                        strIrisbase64 = Convert.ToBase64String(isoImage);
                }
                // Either way, the camera is deinitialized before the pass is left.
                if (!multiple)
                {
                    
                    apis.DeinitCamera();
                    return strIrisbase64;
                }
                else
                {
                    apis.DeinitCamera();
                    break;
                }
            } while (true);

            return strIrisbase64;
        }

        /// <summary>
        /// Fetches a result image of the given kind and format at JPEG quality 100; the list is
        /// returned whatever the SDK result, and a failure is only passed to HandleError.
        /// </summary>
        public List<IddkImage> GetResultImage(IddkImageKind imgKind, IddkImageFormat imgFormat)
        {
            byte jpegQuality = 100;

            List<IddkImage> irisData = new List<IddkImage>();
            IddkResult result = apis.GetResultImage(imgKind, imgFormat, jpegQuality, irisData);

            if (IddkResult.Success != result)
            {
                HandleError(result);
            }
            return irisData;
        }

        /// <summary>
        /// Builds an 8-bit indexed bitmap whose palette maps index i to gray (i, i, i), so each raw
        /// byte is read as a gray level; a null or empty buffer gives null.
        /// </summary>
        public Image CreateBitmap8bits(byte[] pRawBuffer, int nWidth, int nHeight)
        {
            if(pRawBuffer == null ||  pRawBuffer.Length == 0){
                return null;
            }

            Bitmap bitmap8bit = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            ColorPalette palette = bitmap8bit.Palette;

            for(int i = 0; i <= 255; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }

            bitmap8bit.Palette = palette;

            BitmapData data = bitmap8bit.LockBits(new Rectangle(0, 0, bitmap8bit.Width, bitmap8bit.Height), ImageLockMode.WriteOnly, bitmap8bit.PixelFormat);

            // The buffer is copied as one block starting at the first scan line, so its bytes must
            // be laid out row by row like the bitmap rows; for 640 × 480 that is 307200 bytes.
            Marshal.Copy(pRawBuffer, 0, data.Scan0, pRawBuffer.Length);
            bitmap8bit.UnlockBits(data);

            return bitmap8bit;
        }

        /// <summary>
        /// Scales by the smaller of the two ratios so the result fits inside w × h and keeps its
        /// aspect ratio; for 640 × 480 into 320 × 320, wRatio 0.5 and hRatio 0.667 give 0.5 and a
        /// 320 × 240 image.
        /// </summary>
        public Image Resize(Image originalImage, int w, int h)
        {
            int originalWidth = originalImage.Width;
            int originalHeight = originalImage.Height;

            double wRatio = ((double)w) / ((double)originalWidth);
            double hRatio = ((double)h) / ((double)originalHeight);

            double ratio = (wRatio < hRatio) ? wRatio : hRatio;

            int newHeight = Convert.ToInt32(originalHeight * ratio);
            int newWidth = Convert.ToInt32(originalWidth * ratio);

            Image newImage = new Bitmap(newWidth, newHeight);
            Graphics g = Graphics.FromImage(newImage);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.Clear(System.Drawing.Color.Transparent);
            g.DrawImage(originalImage, 0, 0, newWidth, newHeight);

            return newImage;
        }

        /// <summary>
        /// Requests the ISO IMS record of sub-image 1 in revision 2005 and raw format, with no eye
        /// subtype; returns the buffer bytes, or null after HandleError.
        /// </summary>
        private byte[] GetResultISOImage()
        {
            IddkImageFormat imgFormat = IddkImageFormat.RAW;
            IddkImageKind imgKind = IddkImageKind.BMP;

            IddkDataBuffer dataBuffer = new IddkDataBuffer();
            IddkIsoRevision isoRevision = IddkIsoRevision.Revision2005;
            IddkResult error = IddkResult.Success;
            int subImageNo = 1;
            IddkEyeSubtype subtype = IddkEyeSubtype.Ignored;
            imgKind = IddkImageKind.IsoIms;
            isoRevision = IddkIsoRevision.Revision2005;

            error = apis.GetResultIsoImage(isoRevision, imgFormat, imgKind, (byte)subImageNo, subtype, dataBuffer);

            // Because the subtype is Ignored, the two-images-merged and two-images-input results
            // also count as success.
            if (((error == IddkResult.Success)
                || ((subtype == IddkEyeSubtype.Ignored) && (error == IddkResult.IMG_2IMAGES_MERGED)))
                || ((subtype == IddkEyeSubtype.Ignored) && (error == IddkResult.IMG_2IMAGES_INPUT)))
            {
                byte[] result = dataBuffer.Data;
                this.ResetErrorLevel(error);
                return result;
            }
            else
            {
                HandleError(error);
                return null;
            }
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte in order, so {0x0A, 0xFF} gives 0AFF; the 64 is
        /// only the starting capacity.
        /// </summary>
        public string BytesToHexString(Byte[] bytes)
        {
            StringBuilder HexValue = new StringBuilder(64);
            for (int i = 0; i < bytes.Length; i++)
            {
               HexValue.Append(string.Format("{0:X2}", bytes[i]));
            }

            return HexValue.ToString();
        }

        /// <summary>
        /// Only DEVICE_NOTREADY, DRV_IOFAILED and DRV_TIMEOUT lead to any action; every other code
        /// returns without changing state.
        /// </summary>
        public void HandleError(IddkResult error)
        {


            IddkResult result = IddkResult.Success;
            bool autoRecovery = false;
            IddkRecoveryCode recoveryCode = IddkRecoveryCode.ReopenDevice;
            if ((error == IddkResult.DEVICE_NOTREADY) || (error == IddkResult.DRV_IOFAILED) || (error == IddkResult.DRV_TIMEOUT))
            {
                // While the device is marked as sleeping or deeply sleeping, these errors only set
                // errorLevel back to -1.
                if (deviceSleep == true)
                {
                    errorLevel = -1;
                }
                else if (deviceDeepSleep == true)
                {
                    errorLevel = -1;
                }
                else
                {
                    autoRecovery = false;
                    if (autoRecovery == true)
                    {
                        if ((error != IddkResult.DRV_TIMEOUT) && (errorLevel == -1))
                            errorLevel = 0;
                        ++errorLevel;
                        switch (errorLevel)
                        {
                            case 0:
                                recoveryCode = IddkRecoveryCode.ReopenDevice;
                                break;
                            case 1:
                                recoveryCode = IddkRecoveryCode.CloseAndOpenDevice;
                                break;
                            case 2:
                                recoveryCode = IddkRecoveryCode.SoftReset;
                                break;
                            case 3:
                                recoveryCode = IddkRecoveryCode.HardReset;
                                break;
                            case 4:
                                recoveryCode = IddkRecoveryCode.UsbCycling;
                                break;
                            case 5:
                                errorLevel = -1;
                                break;
                        }

                        result = apis.Recovery(recoveryCode);
                        if (result == IddkResult.Success)
                        {
                            if ((recoveryCode == IddkRecoveryCode.HardReset) ||
                                (recoveryCode == IddkRecoveryCode.UsbCycling))
                            {
                                System.Threading.Thread.Sleep(10000);
                                OpenDevice();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces apis with a new wrapper, so it must run before any other member that uses the
        /// SDK; each early return leaves that wrapper without an open device.
        /// </summary>
        public void OpenDevice()
        {
            IddkConfig sdkConfig = new IddkConfig();
            IddkResult result = IddkResult.Success;


            List<String> deviceIDs = new List<String>();  //when NetAddress or USB
            apis = new Iddk2000APIs();
            // Gets the SDK config and switches it to USB communication.
            result = Iddk2000APIs.GetSdkConfig(sdkConfig);
            if (result != IddkResult.Success)
            {
                HandleError(result);
                return;
            }

            // USB is forced, and ResetOnOpenDevice has the SDK reset the device when opening it; a
            // failed SetSdkConfig is reported, but opening continues.
            sdkConfig.CommStd = IddkCommStd.Usb;
            isUsbDevice = true;
            sdkConfig.ResetOnOpenDevice = true;
            result = Iddk2000APIs.SetSdkConfig(sdkConfig);
            if (result != IddkResult.Success)
            {
                HandleError(result);
            }

            string selectedDeviceID = "";
            if (sdkConfig.CommStd == IddkCommStd.Usb)
            {
                result = Iddk2000APIs.ScanDevices(deviceIDs);
                if (result != IddkResult.Success)
                {
                    HandleError(result);
                    return;
                }
                // The first scanned device is the one opened.
                selectedDeviceID = deviceIDs[0];
            }
            else
            {
                return;
            }

            result = apis.OpenDevice(selectedDeviceID);
            // Device info is read only after a successful open; a failed open returns without
            // calling HandleError.
            if (result == IddkResult.Success)
            {
                IddkDeviceInfo deviceInfo = new IddkDeviceInfo();
                result = apis.GetDeviceInfo(deviceInfo);
                if (result == IddkResult.Success)
                    isBino = deviceInfo.IsBinocular;
            }
            else
            {
                return;
            }

            // Here result holds the GetDeviceInfo outcome, so only that failure reaches
            // HandleError.
            if (result != IddkResult.Success)
            {
                HandleError(result);
            }

            // After a successful open and info read, the error level and sleep flags are cleared.
            ResetErrorLevel(result);
        }
    }
}
