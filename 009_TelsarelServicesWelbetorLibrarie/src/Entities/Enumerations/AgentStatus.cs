/*
 * Agent lifecycle states with explicit values 0 to 6; Unknown is 0, which an uninitialized field
 * yields.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum AgentStatus
    {
        Unknown = 0,
        InitializingMachine = 1,
        InitializingComponents = 2,
        CompletedInitialization = 3,
        Running = 4,
        ShuttingDown = 5,
        Stopped = 6
    }
}
