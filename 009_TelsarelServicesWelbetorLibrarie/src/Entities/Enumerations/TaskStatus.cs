/*
 * Task lifecycle statuses: negative values mark rejection or controller failure, while values
 * ascend from Requested 0 through Scheduled 15 to Completed 20 and Failed 30.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Enumerations
{
    public enum TaskStatus
    {
        Rejected                = -10,
        ControllerFailed        = -5,

        Requested               = 0,
        Accepted                = 5,
        Planned                 = 10,
        Scheduled               = 15,

        Completed               = 20,
        Failed                  = 30,
    }
}
