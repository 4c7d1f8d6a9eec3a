namespace Telsarel.Services
{
  internal static class ComponentInfo
  {
    public const string COMPANY = "Telsarel Payments";
    private const string COPYRIGHT_YEAR = "2020";
    public const string COPYRIGHT = "Copyright ©Telsarel Payments " + COPYRIGHT_YEAR;
    /// <summary>
    /// A const may use constants declared below it.
    /// </summary>
    public const string FULL_VERSION = MAJOR_VERSION + "." + MINOR_VERSION + "." + RELEASE_NUMBER + "." + REVISION_NUMBER;
    private const string MAJOR_VERSION = "2";
    private const string MINOR_VERSION = "0";
    private const string RELEASE_NUMBER = "1060";
    private const string REVISION_NUMBER = "609";
    public const string ENVIRONMENT = "A1";
  }
}
