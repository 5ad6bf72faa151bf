/*
 * Declares the exports of sp40wrap.dll as static methods. Each uses stdcall and ANSI strings and
 * returns a short status, which SP40LibClass treats as success only when it is 0. SP40LibClass
 * calls them in a fixed order: Sp40wrap_connect fills a handle through phPrinter, Sp40wrap_write
 * takes that handle, and Sp40wrap_disconnect releases it. Strings marked VBByRefStr go to native
 * code by reference, so the callee can write into them and the string's length limits what it can
 * write back.
 */
using System.Runtime.InteropServices;

namespace sp40_mlt_completo
{
    internal static class Module2
    {
        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_geterrno", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_geterrno([MarshalAs(UnmanagedType.VBByRefStr)] ref string szErr, short nErrLen);

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_initialization", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_initialization();

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_finalization", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_finalization();

        /// <summary>
        /// nPrinterIndex picks the printer. Every caller in SP40LibClass passes index 0 with the
        /// handle variable by reference and uses the value left in it afterwards.
        /// </summary>
        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_connect", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_connect(ref int phPrinter, short nPrinterIndex);

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_disconnect", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_disconnect(ref int phPrinter);

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_read", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_read(int hPrinter, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead, int timeout);

        /// <summary>
        /// lpNumberOfBytesWritten is passed by reference next to the requested count. SP40LibClass
        /// preloads it with the same length as the buffer and passes -1 as the timeout on every
        /// call.
        /// </summary>
        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_write", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_write(int hPrinter, [MarshalAs(UnmanagedType.VBByRefStr)] ref string lpBuffer, int nNumberOfBytesToWrite, ref int lpNumberOfBytesWritten, int timeout);

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_ioctl", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_ioctl(int hPrinter, short command, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pInData, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pOutData);

        /// <summary>
        /// pNumPrinters and buffer are both by reference, so this one call can hand back a count
        /// and text together.
        /// </summary>
        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_list", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_list(ref short pNumPrinters, [MarshalAs(UnmanagedType.VBByRefStr)] ref string buffer);

        [DllImport("sp40wrap.dll", EntryPoint = "Sp40wrap_refreshlist", ExactSpelling = true, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern short Sp40wrap_refreshlist();
    }
}
