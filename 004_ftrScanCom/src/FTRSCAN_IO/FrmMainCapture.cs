namespace FTRSCAN_IO
{
    /// <summary>State of the capture session shared by the capture dialogs.</summary>
    public static class FrmMainCapture
    {
        /// <summary>Whether the capture session has succeeded so far.</summary>
        public static bool isCaptureSuccess;
    }
}
