/*
 * Installation kinds valued 10 to 40; with no zero member, default(InstallationType) has no name.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum InstallationType
    {
        New                  = 10,
        Upgrade              = 20,
        Existing             = 30,
        Reinstall            = 40,
    }
}
