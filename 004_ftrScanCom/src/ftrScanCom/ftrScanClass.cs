using System;
using System.Collections.Generic;
using System.Drawing;
using ftrScanCom.UI;
using ftrScanCom.Utils;
using Ixveren.IMFast.CMS.Entities.FingerPrint;

namespace ftrScanCom
{
    /// <summary>
    /// The device layer that programs call. This part holds the fingerprint capture over the
    /// scanner wrappers.
    /// </summary>
    public partial class ftrScanClass
    {
        /// <summary>The operator's reason for the fingers not captured, set by the enrolment dialog.</summary>
        public static string ReasonForMissingFp;

        /// <summary>The captured fingers: every finger is a key, with null until it is captured.</summary>
        public Dictionary<FingerIndex, FingerPrintData> fpData = NewFpData();

        private int maxEnrollRetries;

        /// <summary>
        /// The scanner EnrollFP uses: 1 Futronic, 3 PB510, 4 Morpho, 6 DigitalPersona U.are.U.
        /// </summary>
        private int fpDeviceType = (int)Interop.DeviceType.Morpho;

        /// <summary>How many times a failed capture is tried again.</summary>
        public void SetMaxEnrollRetries(int retries)
        {
            maxEnrollRetries = retries;
        }

        /// <summary>
        /// Captures the finger (a FingerIndex number) on the scanner of the device type and keeps
        /// it in fpData. The capture option (1 enrolment, 2 verification) captures the same way.
        /// Returns false when no capture of good quality was made within the retries.
        /// </summary>
        public bool EnrollFP(int finger, int captureOption)
        {
            switch (fpDeviceType)
            {
                case (int)Interop.DeviceType.Futronics:
                    using (ftrScanWrapper scanner = new ftrScanWrapper())
                        return scanner.Enroll(maxEnrollRetries) && Store(finger, scanner.Bitmap, scanner.NFIQ, scanner.RawImage, scanner.IsoBuffer, scanner.AnsiTemplate, scanner.WSQImage);
                case 3:
                    using (PB510Wrapper scanner = new PB510Wrapper())
                        return scanner.Enroll(maxEnrollRetries) && Store(finger, null, scanner.NFIQ, scanner.RawImage, scanner.IsoBuffer, scanner.AnsiTemplate, scanner.WSQImage);
                case (int)Interop.DeviceType.Morpho:
                    using (MorphoScanWrapper scanner = new MorphoScanWrapper())
                        return scanner.Enroll(maxEnrollRetries) && Store(finger, scanner.Bitmap, scanner.NFIQ, scanner.RawImage, scanner.IsoBuffer, scanner.AnsiTemplate, scanner.WSQImage);
                case 6:
                    using (URUWrapper scanner = new URUWrapper())
                        return scanner.Enroll(maxEnrollRetries) && Store(finger, null, scanner.NFIQ, scanner.RawImage, scanner.IsoBuffer, scanner.AnsiTemplate, scanner.WSQImage);
                default:
                    throw new NotSupportedException("No fingerprint scanner of type " + fpDeviceType);
            }
        }

        /// <summary>The NFIQ quality (1 best to 5) of the captured finger, -1 when it is not captured.</summary>
        public int GetNfiq(int finger)
        {
            FingerPrintData data = fpData[(FingerIndex)finger];
            return data == null ? -1 : data.Nfiq;
        }

        /// <summary>The captured finger's ISO template in Base64, empty when it is not captured.</summary>
        public string GetIsoTemplate(int finger)
        {
            FingerPrintData data = fpData[(FingerIndex)finger];
            return data == null ? string.Empty : Convert.ToBase64String(data.IsoImage);
        }

        /// <summary>
        /// Captures a finger on the Morpho scanner: its ISO template and its WSQ image, in Base64.
        /// </summary>
        public string[] GetFpTemplateFromMorpho()
        {
            using (MorphoScanWrapper scanner = new MorphoScanWrapper())
            {
                if (!scanner.Enroll(maxEnrollRetries))
                    throw new InvalidOperationException("No fingerprint of good quality was captured");
                return new[] { Convert.ToBase64String(scanner.IsoBuffer), Convert.ToBase64String(scanner.WSQImage ?? new byte[0]) };
            }
        }

        private bool Store(int finger, Image image, uint nfiq, byte[] rawImage, byte[] isoTemplate, byte[] ansiTemplate, byte[] wsqImage)
        {
            fpData[(FingerIndex)finger] = new FingerPrintData(image, (int)nfiq, rawImage, isoTemplate, ansiTemplate, wsqImage);
            return true;
        }

        private static Dictionary<FingerIndex, FingerPrintData> NewFpData()
        {
            Dictionary<FingerIndex, FingerPrintData> data = new Dictionary<FingerIndex, FingerPrintData>();
            foreach (FingerIndex finger in Enum.GetValues(typeof(FingerIndex)))
                data.Add(finger, null);
            return data;
        }
    }
}
