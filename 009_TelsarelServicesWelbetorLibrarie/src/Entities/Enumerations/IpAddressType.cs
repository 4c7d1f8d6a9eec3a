/*
 * Address kinds numbered from 1; no member has zero, the enum default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum IpAddressType
    {
        Machine                         = 1,
        Loopback                        = 2,
    }
}
