// Stand-in of Google Play services' Android.Gms.Common.Apis (stubs/Android): the app only imports GoogleApiClient's members; partial so the SafetyNet binding's needs can be added beside it.
namespace Android.Gms.Common.Apis
{
	public abstract partial class GoogleApiClient : Java.Lang.Object
	{
	}
}
