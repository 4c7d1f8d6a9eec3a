using Telsarel.Libraries.ServerErrors;

namespace Telsarel.Communication.Hosting
{
  /// <summary>
  /// Provides access to globals within the communication assembly
  /// that are necessary to support hosting. These global were traditionally
  /// defined in individual Telsarel products, but they require access to
  /// the communication assembly. Rather than running a strict, traditional inheritance
  /// model in which we force consumers to inherit from an base server error
  /// processor that then references these values - we're opting for a
  /// share pattern.
  /// </summary>
  public static class HostingGlobals
  {
    /// <summary>
    /// A value that indicates whether or not to attempt to read a server errors
    /// from a <see cref="Telsarel.Communication.Messaging.Message"/> or write server
    /// errors from the <see cref="Telsarel.Libraries.CallContextManager"/> into a 
    /// <see cref="Telsarel.Communication.Messaging.Message"/>
    /// </summary>
    internal static bool HostingInUse { get; set; }
  }
}
