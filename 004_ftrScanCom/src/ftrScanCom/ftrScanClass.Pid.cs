using System;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        public void SetFpDeviceType(int deviceType) { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetFpTemplateFromMarpho() { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetEncryptedFPTemplate(string isoTemplate, string rsaPublicKeyXml) { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetEncryptedOTP(string otp) { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetEncryptedSessionKey() { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetEncryptedPid() { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetEncryptedPidBlock() { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
        public string GetCi() { throw new NotImplementedException("issue 5: fingerprint capture for IFIS and OTP encryption"); }
    }
}
