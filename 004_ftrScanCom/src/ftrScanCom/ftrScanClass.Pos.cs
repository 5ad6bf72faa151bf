using System;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        public string GetExternalPrinterComPortByDevice(string deviceType) { throw new NotImplementedException("issue 8: receipt printers"); }
        public string PrintReceiptInExternalPOSPrinter(string text, string portName) { throw new NotImplementedException("issue 8: receipt printers"); }
    }
}
