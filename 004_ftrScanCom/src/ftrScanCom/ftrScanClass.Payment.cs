using System;
using System.Management;
using System.Text;
using ftrScanCom.Utils;

namespace ftrScanCom
{
    /// <summary>
    /// Card readers and PIN pads, by the swipe device type the web page passes (the service's RuPay
    /// VID/PID table): 1 the iMFAST kiosk's card reader, 2 the Kaifa PIN pad, 3 the PAX terminal.
    /// A device's port is the active serial port whose USB device has the type's VID and PID.
    /// </summary>
    public partial class ftrScanClass
    {
        private const byte KioskSwipe = 0x30, KioskEmv = 0x31, KioskCompleteEmv = 0x32, PaxSerialNumber = 0x10;
        private const byte Kaifa = 0xB6, KaifaLoadKey = 0x01, KaifaPinBlock = 0x02, KaifaOtpBlock = 0x03, KaifaDtmk = 0x04, KaifaTmk = 0x05;
        private const byte Tpk = 0x01, Tdk = 0x02;
        private static readonly string[] PaymentDevices = { null, "VID_1234&PID_0101", "VID_0483&PID_5740", "VID_0525&PID_A4A7" };

        /// <summary>
        /// Reads a card on the kiosk: "1" swipes it, "1#amount" reads the chip for an EMV
        /// transaction of the amount. The kiosk's status ("0" read, "1" not) leads its data.
        /// </summary>
        public string SwipeCard(string input)
        {
            string[] parts = input.Split('#');
            string port = PaymentPort(parts[0], "1");
            if (port == null)
                return string.Empty;
            byte[] request = parts.Length > 1
                ? SerialPortHelper.CreatePrintRequestiMFAST(Encoding.ASCII.GetBytes(parts[1]), KioskEmv)
                : SerialPortHelper.CreateRequestiMFAST(KioskSwipe);
            return SerialPortHelper.GetResponseFromSerialPortiMFAST(port, request, false);
        }

        /// <summary>Hands the host's answer (EMV tags in hex) to the card; the kiosk's status leads the card's answer.</summary>
        public string CompleteEMVTrans(string swipeDeviceType, string otherParams)
        {
            string port = PaymentPort(swipeDeviceType, "1");
            if (port == null)
                return string.Empty;
            return SerialPortHelper.GetResponseFromSerialPortiMFAST(port, SerialPortHelper.CreatePrintRequestiMFAST(Encoding.ASCII.GetBytes(otherParams), KioskCompleteEmv), false);
        }

        /// <summary>The PIN block (hex) of the PIN typed on the PIN pad for the card's PAN, under the TPK.</summary>
        public string GetPinBlock(string swipeDeviceType, string track2Data)
        {
            string port = PaymentPort(swipeDeviceType, "2");
            byte[] pan = Encoding.ASCII.GetBytes(track2Data.Split('=')[0]);
            return port == null ? string.Empty : SerialPortHelper.GetResponseKaifa(port, SerialPortHelper.CreatePinBlockRequestKaifa(Kaifa, KaifaPinBlock, pan, pan.Length)) ?? string.Empty;
        }

        /// <summary>The block (hex) of the OTP of otpLength digits typed on the PIN pad, as GetPinBlock.</summary>
        public string GetOTPBlock(string swipeDeviceType, string track2Data, string otpLength)
        {
            string port = PaymentPort(swipeDeviceType, "2");
            byte[] pan = Encoding.ASCII.GetBytes(track2Data.Split('=')[0]);
            return port == null ? string.Empty : SerialPortHelper.GetResponseKaifa(port, SerialPortHelper.CreateOTPBlockRequestKaifa(Kaifa, KaifaOtpBlock, pan, pan.Length, int.Parse(otpLength))) ?? string.Empty;
        }

        /// <summary>Loads the PIN key and the data key (hex) into the PIN pad.</summary>
        public bool InjectKeyToDevice(string swipeDeviceType, string tpk, string tdk)
        {
            string port = PaymentPort(swipeDeviceType, "2");
            return port != null && LoadKey(port, SerialPortHelper.hexTobyte(tpk), Tpk) && LoadKey(port, SerialPortHelper.hexTobyte(tdk), Tdk);
        }

        /// <summary>Loads the terminal master key (hex) into the PIN pad as a TR-31 key block.</summary>
        public bool InjectKeyTMKToDevice(string swipeDeviceType, string tmk)
        {
            string port = PaymentPort(swipeDeviceType, "2");
            byte[] key = SerialPortHelper.hexTobyte(tmk);
            return port != null && !string.IsNullOrEmpty(SerialPortHelper.GetResponseKaifa(port, SerialPortHelper.CreateKeyInjectionRequestETMK1(Kaifa, KaifaTmk, key, key.Length, 0, port)));
        }

        /// <summary>Loads the DTMK (hex) into the PIN pad.</summary>
        public bool InjectKeyDTMKToDevice(string swipeDeviceType, string dtmk)
        {
            string port = PaymentPort(swipeDeviceType, "2");
            byte[] key = SerialPortHelper.hexTobyte(dtmk);
            return port != null && !string.IsNullOrEmpty(SerialPortHelper.GetResponseKaifa(port, SerialPortHelper.CreateKeyInjectionRequestDTMK(Kaifa, KaifaDtmk, key, key.Length, 0)));
        }

        /// <summary>The PAX terminal's serial number, "0" when there is none.</summary>
        public string GetPaxDeviceID()
        {
            string port = PaymentPort("3", "3");
            return (port == null ? null : SerialPortHelper.GetResponseFromSerialPortWithoutSleep(port, SerialPortHelper.CreateRequest(PaxSerialNumber), false)) ?? "0";
        }

        private static bool LoadKey(string port, byte[] key, byte role)
        {
            return !string.IsNullOrEmpty(SerialPortHelper.GetResponseKaifa(port, SerialPortHelper.CreateKeyInjectionRequestEPPK(Kaifa, KaifaLoadKey, key, key.Length, role)));
        }

        /// <summary>The port of the device of the type when the type is the kind asked for and it is attached.</summary>
        private static string PaymentPort(string deviceType, string kind)
        {
            if (deviceType != kind)
                return null;
            string[] ports = SerialPortHelper.GetActivePorts();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID, PNPDeviceID FROM Win32_SerialPort"))
                foreach (ManagementBaseObject device in searcher.Get())
                    if (Array.IndexOf(ports, Convert.ToString(device["DeviceID"])) >= 0 && Convert.ToString(device["PNPDeviceID"]).ToUpperInvariant().Contains(PaymentDevices[int.Parse(kind)]))
                        return Convert.ToString(device["DeviceID"]);
            return null;
        }
    }
}
