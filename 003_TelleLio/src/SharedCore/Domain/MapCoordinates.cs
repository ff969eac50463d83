/*
 * A plain latitude and longitude pair in double precision, settable directly or through the
 * two-value constructor.
 */
namespace SharedCore.Domain
{
    public class MapCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public MapCoordinates() { }

        public MapCoordinates(double pLat, double pLong) 
        {
            Latitude = pLat;
            Longitude = pLong;
        }
    }
}
