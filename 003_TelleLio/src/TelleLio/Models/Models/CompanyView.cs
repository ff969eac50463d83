namespace TelleLio.Models.Models
{
    /// <summary>
    /// A company as listed to pick from: id, name, location line, country and distance.
    /// </summary>
    public class CompanyView
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string Country { get; set; }
        public double Distance { get; set; }
    }
}
