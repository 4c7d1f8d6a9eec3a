/*
 * Product kinds numbered 1 to 3; Unknown, zero, is the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum MicrosProduct
    {
        Unknown = 0,

        Micros3700 = 1,
        Micros9700 = 2,
        SimphonyFe = 3,
    }
}
