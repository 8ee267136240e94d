// Plain stand-in of the forecasting platform.
namespace OndeoSystems.Em2s
{
    /// <summary>A geographic point.</summary>
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
