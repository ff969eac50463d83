namespace TelleLio.Models.Models
{
    /// <summary>
    /// One company found by a company search; Distance is from the searcher's coordinates.
    /// </summary>
    public class CompanyDto
    {
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string Address1 { get; set; }
        public string Country { get; set; }
        public double Distance { get; set; }
    }
}
