// Stand-in for System.Device.Location (Windows location service; GPS is a device): the position
// is the setting GEO_POSITION (environment, "latitude,longitude,accuracy in metres"); with no
// setting the watcher never becomes ready.
using System.Globalization;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN);

        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            HorizontalAccuracy = double.NaN;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double HorizontalAccuracy { get; set; }
        public bool IsUnknown { get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); } }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location) { Location = location; }
        public T Location { get; }
    }

    public class GeoCoordinateWatcher
    {
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy)
        {
            Status = GeoPositionStatus.Disabled;
            Position = new GeoPosition<GeoCoordinate>(GeoCoordinate.Unknown);
        }

        public GeoPositionStatus Status { get; private set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; }

        public void Start()
        {
            string setting = Environment.GetEnvironmentVariable("GEO_POSITION");
            if (string.IsNullOrEmpty(setting))
            {
                Status = GeoPositionStatus.NoData;
                return;
            }
            string[] parts = setting.Split(',');
            var location = new GeoCoordinate(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            if (parts.Length > 2) location.HorizontalAccuracy = double.Parse(parts[2], CultureInfo.InvariantCulture);
            Position = new GeoPosition<GeoCoordinate>(location);
            Status = GeoPositionStatus.Ready;
        }
    }
}
