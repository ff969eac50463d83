/*
 * Makes the Android resource id constants reachable as Resource in this namespace and turns off
 * missing XML doc warnings.
 */
#pragma warning disable 1591

namespace TelleLio.AndroidNS
{
	public partial class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
	{
		public Resource() : base()
		{
		}
	}
}
