/*
 * A latitude and longitude pair. The parameterless constructor gives 0, 0.
 */
namespace TelleLio.Models.Models
{
	public class BICoordinates
	{
		public BICoordinates()
		{
			Latitude = 0;
			Longitude = 0;
		}

		public BICoordinates(double pLat, double pLong)
		{
			Latitude = pLat;
			Longitude = pLong;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
}
