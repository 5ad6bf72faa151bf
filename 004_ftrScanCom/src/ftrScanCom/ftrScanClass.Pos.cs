using System.Collections.Generic;
using System.Management;
using System.Text;
using ftrScanCom.Utils;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        /// <summary>
        /// The USB id (VID,PID) of the serial port of each receipt printer type, as WMI names it in
        /// the port's PNPDeviceID. Types 3 (Evolute, Bluetooth) and 5 (Everycom, a system printer)
        /// have no serial port.
        /// </summary>
        private static readonly Dictionary<string, string> PosPrinterUsbIds = new Dictionary<string, string>
        {
            { "1", "0416,5011" },
            { "4", "0483,5720" },
        };

        /// <summary>The serial port (COMn) of the attached printer of the type, or "" when none is.</summary>
        public string GetExternalPrinterComPortByDevice(string deviceType)
        {
            string usbId;
            if (deviceType == null || !PosPrinterUsbIds.TryGetValue(deviceType, out usbId))
                return string.Empty;
            string[] vidPid = usbId.Split(',');
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
                foreach (ManagementObject port in searcher.Get())
                {
                    string pnpId = (string)port.GetPropertyValue("PNPDeviceID");
                    if (pnpId != null && pnpId.ToUpperInvariant().Contains("VID_" + vidPid[0] + "&PID_" + vidPid[1]))
                        return port["DeviceID"].ToString();
                }
            return string.Empty;
        }

        /// <summary>Prints the text on the receipt printer at the port and feeds the paper out.</summary>
        public string PrintReceiptInExternalPOSPrinter(string text, string portName)
        {
            SerialPortHelper.GetResponseFromSerialPortWithoutSleepPrinter(portName, Encoding.ASCII.GetBytes(text + "\n\n\n\n"));
            return "0";
        }
    }
}
