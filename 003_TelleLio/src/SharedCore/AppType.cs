namespace SharedCore
{
	//When changing this be sure to also change the version number of the mobile apps so they get resubmitted to the stores
	//with alternate bundle identifiers, etc.
	public enum AppType
	{
		/// <summary>
		/// Generic is 0 and is the default value.
		/// </summary>
		Generic,
		Branded
	}
}
