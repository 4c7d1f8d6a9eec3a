/*
 * Bit flags for component status, so states can combine: Running | Online is 3.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    [System.Flags]
    public enum ComponentStatus
    {
        Unknown = 0,

        Running = 1,

        Online = 2,
        Offline = 4,

        Stopped = 128,

        Failed = 32768,
    }
}
