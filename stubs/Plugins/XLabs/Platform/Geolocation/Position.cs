// Stand-in for XLabs.Platform: a geographic position.
namespace XLabs.Platform.Services.Geolocation
{
    public class Position
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
