namespace TelleLio.AndroidNS
{
	/// The outcome of a local check: its status, a message to show and the data it produced.
	public class APPMessage<T>
	{
		public string Status { get; set; }
		public string Message { get; set; }
		public T Data { get; set; }
	}
}
