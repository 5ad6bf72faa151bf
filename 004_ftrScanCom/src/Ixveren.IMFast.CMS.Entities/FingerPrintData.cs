using System.Collections.Generic;
using System.Drawing;
using ftrScanCom.UI;

namespace Ixveren.IMFast.CMS.Entities.FingerPrint
{
    /// <summary>One captured finger: its image, quality and templates.</summary>
    public class FingerPrintData
    {
        public FingerPrintData(Image image, int nfiq, byte[] rawImage, byte[] isoImage, byte[] ansiTemplate, byte[] wsqImage)
        {
            Image = image;
            Nfiq = nfiq;
            RawImage = rawImage;
            IsoImage = isoImage;
            AnsiTemplate = ansiTemplate;
            WsqImage = wsqImage;
        }

        public Image Image { get; }

        /// <summary>NFIQ quality, 1 (best) to 5.</summary>
        public int Nfiq { get; }

        public byte[] RawImage { get; }

        /// <summary>The ISO fingerprint template.</summary>
        public byte[] IsoImage { get; }

        public byte[] AnsiTemplate { get; }

        public byte[] WsqImage { get; }
    }
}

namespace Ixveren.IMFast.CMS.Entities.Dictionaries
{
    /// <summary>A set of fingers, e.g. those already captured.</summary>
    public class FingerPrints : List<FingerIndex>
    {
    }
}
