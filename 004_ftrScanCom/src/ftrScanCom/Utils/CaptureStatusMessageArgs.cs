/*
 * Declares a callback type that receives one status message string.
 */
namespace ftrScanCom.Utils
{
    internal delegate void CaptureStatusMessageHandler(string message);
}
