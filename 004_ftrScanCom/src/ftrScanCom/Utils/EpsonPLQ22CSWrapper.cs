/*
 * Declares P/Invoke entry points into PLQ20W32.dll for a printer: opening and closing a port,
 * loading, writing text, setting font, CPI, LPI, vertical position and form, reading bar data,
 * ejecting and querying paper status. No CharSet is given, so string and StringBuilder arguments
 * are marshalled as ANSI under the default Winapi calling convention. PrtBarRead writes into its
 * StringBuilder without a length argument, so the caller sets Capacity beforehand.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
namespace ftrScanCom.Utils
{
    internal static class EpsonPLQ22CSWrapper
    {
        /// <summary>
        /// Sequential by default, so it marshals as two 32-bit unsigned values, dwArea and then
        /// dwDirection, passed by value to PrtSetBarRe.
        /// </summary>
        internal struct _PRTBAR
        {
            public uint dwArea;
            public uint dwDirection;
        }
        const string EPSON_PRINTER_DLL = "PLQ20W32.dll";

        /// <summary>
        /// Bound by export ordinal 1 rather than by name, so the library's export at that ordinal
        /// decides which function runs, whatever its exported name.
        /// </summary>
        [DllImport(EPSON_PRINTER_DLL, EntryPoint = "#1")]
        internal static extern UInt16 PrtOpen(string PORT_NAME);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern UInt16 PrtLoad();

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern UInt16 PrtClose();

        /// <summary>
        /// On Windows a C long is 32 bits, so len and direction are int (a C# long is 64 bits).
        /// </summary>
        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern UInt16 PrtBarRead(StringBuilder data,out int len,out int direction);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern UInt16 PrtEject();

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern UInt16 PrtWrite(string text, uint len);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtSetFont(int font);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtSetCPI(int cpi);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtSetLPI(int lpi);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtPosAbsV(int PosAV);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtPosRelV(int PosRV);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtSetBarRe(_PRTBAR prtBAR);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtSetForm(PRTFORM prtForm);

        [DllImport(EPSON_PRINTER_DLL)]
        internal static extern int PrtPaperStatus(out int lpPaperStat);

    }
}
