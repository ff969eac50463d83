/*
 * Holds a distance and duration from a location; DistanceKM divides metres by 1000, so 2500 metres
 * gives 2.5.
 */
namespace SharedCore.Domain
{
    public class MapDistance
    {
        public long FromLocationId { get; set; }
        public double DistanceMetres { get; set; }
        public double DurationMin { get; set; }
        public bool IsInvalid { get; set; }
        public double DistanceKM { get { return DistanceMetres / 1000; } }        
    }
}
