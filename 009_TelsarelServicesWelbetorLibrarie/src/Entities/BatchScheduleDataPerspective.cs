/*
 * Two members with implicit values: Agent is 0, which is also the default, and Controller is 1.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public enum BatchScheduleDataPerspective
    {
        Agent,
        Controller
    }
}
