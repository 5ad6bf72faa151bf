using System;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        public string ScanQRCode() { throw new NotImplementedException("issue 9: QR scan"); }
    }
}
