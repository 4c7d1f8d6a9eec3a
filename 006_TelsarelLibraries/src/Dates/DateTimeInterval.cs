/*
 * Units ascend in size, from Milliseconds 0 through Years 7.
 */
namespace Telsarel.Libraries.Dates
{
    public enum DateTimeInterval
    {
        Milliseconds = 0,
        Seconds,
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years
    }
}
