using System;
using System.Drawing;

namespace ftrScanCom.Utils
{
    public class EverycomPrinterHelper
    {
        public EverycomPrinterHelper(string text, Image logo) { throw new NotImplementedException("issue 8: receipt printers"); }
        public void Print() { throw new NotImplementedException("issue 8: receipt printers"); }
    }
}
