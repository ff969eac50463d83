/*
 * Integer codes for sign-in providers, each distinct, from Local at 1 to Facebook at 6.
 */
namespace SharedCore.Domain
{
	public static class AuthenticationProvider
	{
		public const int Facebook = 6;
		public const int LinkedIn = 4;
		public const int Microsoft = 3;
        public const int Instagram = 2;
        public const int Google = 5;
        public const int Local = 1;
	}

}
