/*
 * Launcher request kinds; StartProcess is the only member besides the default.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Launcher
{
    public enum RequestType
    {
        Unknown = 0,
        StartProcess = 1,
    }
}
