namespace Telsarel.Services 
{
	/// <summary>
	/// Shared build constants; FULL_VERSION is assembled separately, so it must be kept in step
	/// with the four version parts by hand.
	/// </summary>
	static class ComponentInfo
	{
		public const string COMPANY = "Telsarel Payments";
		private const string COPYRIGHT_YEAR = "2020";
		public const string COPYRIGHT = "Copyright ©" + COMPANY + " " + COPYRIGHT_YEAR;
		public const string FULL_VERSION = "2." + "0" + ".1060.609";
		private const string MAJOR_VERSION = "2";
		private const string MINOR_VERSION = "0";
		private const string RELEASE_NUMBER = "1060";
		private const string REVISION_NUMBER = "609";
		public const string ENVIRONMENT = "A1";
	}
}
