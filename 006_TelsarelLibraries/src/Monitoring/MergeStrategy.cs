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
        Heterogenous = 1 << 4,

        /// <summary>
        /// Alternatives: functional while any one is; the redundancy counts the functional ones.
        /// </summary>
        Functional = Homogenous | AtLeastOneRequired,

        /// <summary>
        /// As functional as the weakest sibling: all are required and the lowest redundancy wins.
        /// </summary>
        ForceLowestFunctionality = Heterogenous | AllRequired,

        /// <summary>
        /// Functional alternatives; degraded only as redundancy drops; latency of the fastest.
        /// </summary>
        DegradedWhenMinRedundency_MinimumResponseTime = Functional | 1 << 5,

        /// <summary>
        /// All required; any degraded sibling degrades the whole; latency of the slowest.
        /// </summary>
        DegradedWhenAnyDegraded_MaximumResponseTime = ForceLowestFunctionality | 1 << 6
    }
}
