namespace TelleLio.AndroidNS
{
	/// Social login settings under the names LoginActivity reads; empty hides the provider.
	public static partial class BrandProperties
	{
		public const string FacebookClientId = FacebookAuthApplicationId;
		public const string FacebookClientScopeSecret = "";
		public const string MicrosoftClientId = MicrosoftAuthApplicationId;
		public const string MicrosoftURLScheme = "";
		public const string LinkedInValidateURL = "";
		public const string InstagramClientId = InstagramAuthClientId;
		public const string InstagramClientSecret = InstagramAuthClientSecret;
		public const string InstagramPrivateUrl = "";
	}
}
