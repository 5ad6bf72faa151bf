using System.Runtime.InteropServices;

namespace ftrScanCom.Interop
{
    /// <summary>
    /// Fingerprint scanners by name (as the Device settings hold them), numbered as the device
    /// types of ftrScanClass.
    /// </summary>
    public enum DeviceType
    {
        Futronics = 1,
        Morpho = 4,
    }

    /// <summary>Width in pixels of a scanner's raw image.</summary>
    public enum DeviceWidth
    {
        Futronics = 320,
        Morpho = 256,
    }

    /// <summary>Height in pixels of a scanner's raw image.</summary>
    public enum DeviceHeight
    {
        Futronics = 480,
        Morpho = 400,
    }

    // The Futronic scan API's structures, laid out as its ftrScanAPI.h declares them.

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_IMAGE_SIZE
    {
        internal int nWidth;
        internal int nHeight;
        internal int nImageSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class FTRSCAN_DEVICE_INFO
    {
        internal uint dwStructSize;
        internal byte byDeviceCompatibility;
        internal ushort wPixelSizeX;
        internal ushort wPixelSizeY;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_VERSION
    {
        internal ushort wMajorVersionHi;
        internal ushort wMajorVersionLo;
        internal ushort wMinorVersionHi;
        internal ushort wMinorVersionLo;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_VERSION_INFO
    {
        internal uint dwVersionInfoSize;
        internal FTRSCAN_VERSION APIVersion;
        internal FTRSCAN_VERSION HardwareVersion;
        internal FTRSCAN_VERSION FirmwareVersion;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_INTERFACES_LIST
    {
        /// <summary>Status of each of the 128 interfaces: 0 available, 1 not available.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        internal int[] InterfaceStatus;
    }

    // Nothing calls the functions that take these, so their fields are left out.

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_FAKE_REPLICA_PARAMETERS
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_FAKE_REPLICA_BUFFER
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_LFD_CONSTANTS
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct FTRSCAN_PROPERTY_LFD_LEVEL
    {
    }
}
