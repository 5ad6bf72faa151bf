using System;
using System.Text;
using ftrScanCom.Utils;
using sp40_mlt_completo;

namespace ftrScanCom
{
    /// <summary>
    /// The passbook printers: the Epson PLQ-22 over its library (EpsonPLQ22CSWrapper) and the TVS
    /// SP40 over part 003's SP40LibClass. Each call opens the printer and closes it again.
    /// </summary>
    public partial class ftrScanClass
    {
        /// <summary>The port the Epson passbook printer is opened on.</summary>
        private const string PassbookPrinterPort = "USB001";

        /// <summary>True when the Epson passbook printer answers.</summary>
        public bool OpenPassbookPrinter()
        {
            if (EpsonPLQ22CSWrapper.PrtOpen(PassbookPrinterPort) != 0) return false;
            EpsonPLQ22CSWrapper.PrtClose();
            return true;
        }

        /// <summary>Ejects the passbook from the Epson printer; false when the printer does not answer.</summary>
        public bool EjectPassBook()
        {
            if (EpsonPLQ22CSWrapper.PrtOpen(PassbookPrinterPort) != 0) return false;
            bool ejected = EpsonPLQ22CSWrapper.PrtEject() == 0;
            EpsonPLQ22CSWrapper.PrtClose();
            return ejected;
        }

        /// <summary>0 when a passbook is in the Epson printer, 1 when none is, -1 when the printer does not answer.</summary>
        public int CheckPaperStatus()
        {
            if (EpsonPLQ22CSWrapper.PrtOpen(PassbookPrinterPort) != 0) return -1;
            int paper;
            int status = EpsonPLQ22CSWrapper.PrtPaperStatus(out paper) == 0 ? paper : -1;
            EpsonPLQ22CSWrapper.PrtClose();
            return status;
        }

        /// <summary>
        /// Prints the rows of printData (separated by '_') in the passbook in the Epson printer, in
        /// the font, CPI and LPI given, on the lines after the linesPrinted lines already printed
        /// (the first page starts firstPageVerticalStartIndex lines down). When isPageBreakAtThirty
        /// is "true" the lines after the 30th are on the second page, which leaves the same space
        /// at its top for the header when secondPageheaderSpaceReqd is "true". Printing stops when
        /// the passbook holds maxLinesPassbookCanPrint lines. Both banks print alike.
        /// Returns, as the TVS SP40 does, "rows printed,rows given,lines now printed" (0 when the
        /// passbook is full), "-1" when the printer does not answer, "-2" when no passbook is in
        /// it, "-3" when the printing fails.
        /// </summary>
        public string PrintPassbookELRANIX(string printData, int font, int cpi, int lpi, int linesPrinted, string secondPageheaderSpaceReqd, string isPageBreakAtThirty, int maxLinesPassbookCanPrint, int firstPageVerticalStartIndex, string bank)
        {
            if (EpsonPLQ22CSWrapper.PrtOpen(PassbookPrinterPort) != 0) return "-1";
            try
            {
                int paper;
                if (EpsonPLQ22CSWrapper.PrtPaperStatus(out paper) != 0 || paper != 0) return "-2";
                EpsonPLQ22CSWrapper.PrtSetFont(font);
                EpsonPLQ22CSWrapper.PrtSetCPI(cpi);
                EpsonPLQ22CSWrapper.PrtSetLPI(lpi);
                int headerSpace = IsTrue(isPageBreakAtThirty) && IsTrue(secondPageheaderSpaceReqd) ? firstPageVerticalStartIndex : 0;
                int line = linesPrinted;
                var text = new StringBuilder();
                text.Insert(0, "\r\n", firstPageVerticalStartIndex + line + (line >= 30 ? headerSpace : 0));
                string[] rows = printData.Split('_');
                foreach (string row in rows)
                {
                    if (line >= maxLinesPassbookCanPrint) break;
                    if (line == 30 && line > linesPrinted) text.Insert(text.Length, "\r\n", headerSpace);
                    text.Append(row).Append("\r\n");
                    line++;
                }
                string data = text.ToString();
                if (EpsonPLQ22CSWrapper.PrtWrite(data, (uint)data.Length) != 0) return "-3";
                return (line - linesPrinted) + "," + rows.Length + "," + (line >= maxLinesPassbookCanPrint ? 0 : line);
            }
            finally
            {
                EpsonPLQ22CSWrapper.PrtClose();
            }
        }

        private static bool IsTrue(string text)
        {
            bool value;
            return bool.TryParse(text, out value) && value;
        }

        /// <summary>True when the TVS SP40 passbook printer is connected.</summary>
        public bool TVSSP40_OpenPassbookPrinter()
        {
            int result = -1;
            new SP40LibClass().OpenPassbookPrinter(ref result);
            return result == 0;
        }

        /// <summary>Ejects the passbook from the TVS SP40 printer; false when it cannot.</summary>
        public bool TVSSP40_EjectPassBook()
        {
            int result = -1;
            new SP40LibClass().EjectPassBook(ref result);
            return result == 0;
        }

        /// <summary>0 when the TVS SP40 printer is connected, -1 when not, -9 on an error.</summary>
        public int TVSSP40_CheckPaperStatus()
        {
            int result = -1;
            new SP40LibClass().CheckPaperStatus(ref result);
            return result;
        }

        /// <summary>
        /// Prints the rows of printData (separated by '_') on the TVS SP40 after the linesPrinted
        /// lines already printed, up to its page break at line 30, and ejects the passbook; the
        /// printer has no font, pitch or layout settings. Returns SP40LibClass's answer: "rows
        /// printed,rows given,next line" or a negative code.
        /// </summary>
        public string TVSSP40_PrintPassbook(string printData, int font, int cpi, int lpi, int linesPrinted, string secondPageheaderSpaceReqd, string isPageBreakAtThirty, int maxLinesPassbookCanPrint, int firstPageVerticalStartIndex)
        {
            string result = string.Empty;
            new SP40LibClass().PrintPassbook(printData, linesPrinted, printData.Split('_').Length, ref result);
            return result;
        }
    }
}
