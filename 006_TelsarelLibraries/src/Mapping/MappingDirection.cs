using System;

namespace Telsarel.Libraries.Mapping
{
    /// <summary>
    /// Both = 3 is Source | Destination, so HasFlag(Source) is true for Both.
    /// </summary>
    [Flags]
    public enum MappingDirection
    {
        None = 0,
        Source = 1,
        Destination = 2,
        Both = 3
    }
}
