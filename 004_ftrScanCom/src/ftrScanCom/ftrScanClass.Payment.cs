using System;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        public string SwipeCard(string input) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public string CompleteEMVTrans(string swipeDeviceType, string otherParams) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public string GetPinBlock(string swipeDeviceType, string track2Data) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public string GetOTPBlock(string swipeDeviceType, string track2Data, string otpLength) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public bool InjectKeyToDevice(string swipeDeviceType, string tpk, string tdk) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public bool InjectKeyTMKToDevice(string swipeDeviceType, string tmk) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public bool InjectKeyDTMKToDevice(string swipeDeviceType, string dtmk) { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
        public string GetPaxDeviceID() { throw new NotImplementedException("issue 6: card swipe, EMV, PIN pads and key injection"); }
    }
}
