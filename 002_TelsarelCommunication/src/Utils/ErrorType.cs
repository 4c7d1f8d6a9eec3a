/*
 * Error severity levels, from Fatal as the default value 0 down to Debug.
 */
namespace Telsarel.Communication.Utils
{
    public enum ErrorType
    {
        Fatal,
        Error,
        Warn,
        Info,
        Debug
    }
}
