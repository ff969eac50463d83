/*
 * The loyalty points a service awards, with the service's id and name.
 */
namespace TelleLio.Models.Models
{
	public class BIServicePoints : BaseModel
	{
		public BIServicePoints() { }

		public long ServiceId { get; set; }
		public string ServiceName { get; set; }
		public long ServicePoints { get; set; }
	}
}
