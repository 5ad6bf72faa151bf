using System;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        public bool OpenPassbookPrinter() { throw new NotImplementedException("issue 7: passbook printers"); }
        public bool EjectPassBook() { throw new NotImplementedException("issue 7: passbook printers"); }
        public int CheckPaperStatus() { throw new NotImplementedException("issue 7: passbook printers"); }
        public string PrintPassbookELRANIX(string printData, int font, int cpi, int lpi, int linesPrinted, string secondPageheaderSpaceReqd, string isPageBreakAtThirty, int maxLinesPassbookCanPrint, int firstPageVerticalStartIndex, string bank) { throw new NotImplementedException("issue 7: passbook printers"); }
        public bool TVSSP40_OpenPassbookPrinter() { throw new NotImplementedException("issue 7: passbook printers"); }
        public bool TVSSP40_EjectPassBook() { throw new NotImplementedException("issue 7: passbook printers"); }
        public int TVSSP40_CheckPaperStatus() { throw new NotImplementedException("issue 7: passbook printers"); }
        public string TVSSP40_PrintPassbook(string printData, int font, int cpi, int lpi, int linesPrinted, string secondPageheaderSpaceReqd, string isPageBreakAtThirty, int maxLinesPassbookCanPrint, int firstPageVerticalStartIndex) { throw new NotImplementedException("issue 7: passbook printers"); }
    }
}
