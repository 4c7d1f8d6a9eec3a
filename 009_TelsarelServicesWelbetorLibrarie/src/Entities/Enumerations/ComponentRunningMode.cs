/*
 * Component run modes; Unknown, zero, is the value an unset field holds.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum ComponentRunningMode
    {
        Unknown = 0,
        NonInteractive = 1,
        Interactive = 2,
        Stopped = 3,
    }
}
