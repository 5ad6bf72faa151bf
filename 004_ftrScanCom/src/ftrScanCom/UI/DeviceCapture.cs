using ftrScanCom.Interop;
using System.Resources;

namespace ftrScanCom.UI
{
    /// <summary>
    /// Interface for sending status messages while performing capture
    /// </summary>
    internal delegate void CaptureStatusMessageHandler(string message);
    
    /// <summary>
    /// Interface for sending status messages while performing capture for IMFast Compliant Devices.
    /// </summary>
    internal delegate void CaptureStatusMessageImfastHandler(string message);

    /// <summary>
    /// Left hand is numbered 1 to 5 and right hand 6 to 10, the reverse of IENGINE_FINGER_POSITION;
    /// the same number means different fingers in the two enums.
    /// </summary>
    public enum FingerIndex
    {
        UNKNOWN_FINGER = 0,
        LEFT_THUMB = 1,
        LEFT_INDEX = 2,
        LEFT_MIDDLE = 3,
        LEFT_RING = 4,
        LEFT_LITTLE = 5,
        RIGHT_THUMB = 6,
        RIGHT_INDEX = 7,
        RIGHT_MIDDLE = 8,
        RIGHT_RING = 9,
        RIGHT_LITTLE = 10,
    }
}
