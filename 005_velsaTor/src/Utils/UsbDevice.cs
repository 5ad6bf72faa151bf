namespace Utils.Utilities
{
    /// <summary>
    /// A USB device as WMI lists it; VID and PID are the four hex digits after "VID_" and "PID_"
    /// of the device id, upper case ("" when absent).
    /// </summary>
    public class UsbDevice
    {
        public UsbDevice(string deviceId, string description)
        {
            DeviceId = deviceId;
            Description = description;
            VID = Field(deviceId, "VID_");
            PID = Field(deviceId, "PID_");
        }

        public string DeviceId { get; }
        public string Description { get; }
        public string VID { get; }
        public string PID { get; }

        private static string Field(string deviceId, string name)
        {
            int at = (deviceId ?? "").ToUpperInvariant().IndexOf(name);
            return at < 0 || at + name.Length + 4 > deviceId.Length ? "" : deviceId.Substring(at + name.Length, 4).ToUpperInvariant();
        }
    }
}
