/*
 * Values in order are None 0, Currency 1 and Percentage 2.
 */
namespace Telsarel.Libraries.Logging
{
    public enum Format
    {
        None,
        Currency,
        Percentage
    }
}
