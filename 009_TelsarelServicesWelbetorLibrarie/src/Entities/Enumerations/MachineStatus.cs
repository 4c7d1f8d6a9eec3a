/*
 * Machine states; Unknown, zero, is what an unset field holds.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum MachineStatus
    {
        Unknown = 0,

        Running = 1,
    }
}
