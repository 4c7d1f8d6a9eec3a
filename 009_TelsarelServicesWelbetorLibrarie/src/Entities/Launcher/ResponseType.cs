/*
 * Launcher reply outcomes; Success is zero, so an unset value reads as Success.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.Launcher
{
    public enum ResponseType
    {
        Success = 0,
        Error = 1,
    }
}
