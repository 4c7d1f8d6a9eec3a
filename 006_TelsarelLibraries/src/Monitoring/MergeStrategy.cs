using System;

namespace Telsarel.Libraries.Monitoring
{
    /// <summary>
    /// Bit 0 is unused and no member is 0; DefaultStrategy = 4 | 8 = 12.
    /// </summary>
    [Flags]
    public enum MergeStrategy
    {
        /// <summary>
        /// Refers to members declared below; C# allows this within one enum.
        /// </summary>
        DefaultStrategy = Homogenous | AtLeastOneRequired,
        AllRequired = 1 << 1,
        AtLeastOneRequired = 1 << 2,
        Homogenous = 1 << 3,
        Heterogenous = 1 << 4
    }
}
