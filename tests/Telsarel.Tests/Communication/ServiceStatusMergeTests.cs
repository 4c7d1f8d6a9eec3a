/*
 * Checks ServiceStatus.MergeSiblings on the same three siblings under four strategies. The
 * siblings are functional with redundancy 3 and latency 10, functional with redundancy 2 and
 * latency 30, and not functional with redundancy 0 and latency 5.
 */
using System;
using Newtonsoft.Json.Linq;
using Telsarel.Libraries.Monitoring;
using Xunit;

namespace Telsarel.Tests.Communication
{
    public class ServiceStatusMergeTests
    {
        private static ServiceStatus Status(bool functional, int redundancy, double latency)
        {
            var status = functional
                ? ServiceStatus.CreateFunctionalStatus(Guid.NewGuid(), 1, typeof(ServiceStatusMergeTests))
                : ServiceStatus.CreateNotFunctionalStatus(Guid.NewGuid(), 1, typeof(ServiceStatusMergeTests));
            status.MinimumRedundancy = redundancy;
            status.OverrideLatencies(latency);
            return status;
        }

        [Theory]
        [InlineData(MergeStrategy.Functional, true, 2, 0)]
        [InlineData(MergeStrategy.DegradedWhenMinRedundency_MinimumResponseTime, true, 2, 10)]
        [InlineData(MergeStrategy.ForceLowestFunctionality, false, 2, 0)]
        [InlineData(MergeStrategy.DegradedWhenAnyDegraded_MaximumResponseTime, false, 2, 30)]
        public void Merge_follows_the_strategy(MergeStrategy strategy, bool functional, int redundancy, double latency)
        {
            // With these inputs, Functional stays functional with latency 0, and the
            // minimum-response-time strategy stays functional with latency 10. The
            // lowest-functionality strategy gives not functional with latency 0, and the
            // maximum-response-time strategy gives not functional with latency 30. Every case
            // expects a merged redundancy of 2.
            var merged = ServiceStatus.MergeSiblings(strategy,
                Status(true, 3, 10), Status(true, 2, 30), Status(false, 0, 5));

            Assert.Equal(functional, merged.IsFunctional);
            Assert.Equal(redundancy, merged.MinimumRedundancy);
            // The latency is read from the merged status's RequestLatency field after it is
            // serialized to JSON.
            Assert.Equal(latency, JObject.FromObject(merged)["RequestLatency"].Value<double>());
        }
    }
}
