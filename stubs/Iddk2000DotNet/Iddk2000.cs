// Compile-only stand-in for Iddk2000DotNet, the .NET SDK of the IriTech IDDK 2000 iris camera: the
// types and members that 004's IrisHelper names. Nothing in the program calls IrisHelper, so every
// call of the camera answers that no device is ready.
using System.Collections.Generic;

namespace Iddk2000DotNet
{
    public enum IddkResult
    {
        Success,
        DEVICE_NOTREADY,
        DRV_IOFAILED,
        DRV_TIMEOUT,
        XCAP_TIMEOUT,
        IMG_NOTREADY,
        IMG_2IMAGES_MERGED,
        IMG_2IMAGES_INPUT,
    }

    public enum IddkCaptureMode { Normal }

    public enum IddkQualityMode { Lowest }

    public enum IddkCaptureOperationMode { QualityCheck }

    public enum IddkEyeSubtype { Ignored }

    public enum IddkDistance { Medium }

    public enum IddkCaptureStatus { Ready, DesertIris, SuccessAccepted, XCapTimeout2 }

    public enum IddkImageKind { BMP, IsoIms }

    public enum IddkImageFormat { RAW }

    public enum IddkIsoRevision { Revision2005 }

    public enum IddkRecoveryCode { ReopenDevice, CloseAndOpenDevice, SoftReset, HardReset, UsbCycling }

    public enum IddkCommStd { Usb }

    public class IddkInteger { }

    public class IddkDeviceConfig { }

    public class IddkIrisQuality { }

    public class IddkImage { }

    public class IddkDataBuffer
    {
        public byte[] Data { get; set; }
    }

    public class IddkConfig
    {
        public IddkCommStd CommStd { get; set; }

        public bool ResetOnOpenDevice { get; set; }
    }

    public class IddkDeviceInfo
    {
        public bool IsBinocular { get; set; }
    }

    public class Iddk2000APIs
    {
        /// <summary>
        /// Every method here ignores its arguments, opens no camera and leaves any list or buffer
        /// passed in untouched, where the IriTech SDK fills them from the attached device.
        /// </summary>
        private const IddkResult NoDevice = IddkResult.DEVICE_NOTREADY;

        public static IddkResult GetSdkConfig(IddkConfig config) => NoDevice;

        public static IddkResult SetSdkConfig(IddkConfig config) => NoDevice;

        public static IddkResult ScanDevices(List<string> deviceIds) => NoDevice;

        public IddkResult OpenDevice(string deviceId) => NoDevice;

        public IddkResult CloseDevice() => NoDevice;

        public IddkResult GetDeviceInfo(IddkDeviceInfo info) => NoDevice;

        public IddkResult Recovery(IddkRecoveryCode code) => NoDevice;

        public IddkResult InitCamera(IddkInteger serialNumber, IddkInteger version) => NoDevice;

        public IddkResult DeinitCamera() => NoDevice;

        public IddkResult StartCapture(IddkCaptureMode mode, int distance, IddkQualityMode quality, IddkCaptureOperationMode operation,
            IddkEyeSubtype eye, bool detectSmile, object captureCallback, object callbackArgument) => NoDevice;

        public IddkResult StopCapture() => NoDevice;

        public IddkResult GetStreamImage(List<IddkImage> images, out IddkCaptureStatus status)
        {
            // The out status is fixed at Ready whatever the call, whereas the real SDK reports the
            // camera's actual capture state.
            status = IddkCaptureStatus.Ready;
            return NoDevice;
        }

        public IddkResult GetCaptureStatus(out IddkCaptureStatus status)
        {
            status = IddkCaptureStatus.Ready;
            return NoDevice;
        }

        public IddkResult GetResultQuality(List<IddkIrisQuality> qualities) => NoDevice;

        public IddkResult GetResultImage(IddkImageKind kind, IddkImageFormat format, byte jpegQuality, List<IddkImage> images) => NoDevice;

        public IddkResult GetResultIsoImage(IddkIsoRevision revision, IddkImageFormat format, IddkImageKind kind, byte subImage,
            IddkEyeSubtype eye, IddkDataBuffer buffer) => NoDevice;
    }
}
