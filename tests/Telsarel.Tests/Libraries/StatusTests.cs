/*
 * Checks three monitoring helpers: counter rules read from the app config, single rule strings
 * parsed by TryParse, and ServiceStatus.MergeSiblings combining sibling statuses under a merge
 * strategy. The config test depends on the test project's app config holding exactly one valid
 * counter rule next to rules that must be skipped.
 */
using System;
using Telsarel.Libraries.Monitoring;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class StatusTests
    {
        [Fact]
        public void Counters_to_monitor_are_read_from_app_config_and_bad_ones_skipped()
        {
            // Assert.Single fails unless exactly one rule survives, so adding another valid
            // counter to the test config breaks this test.
            var counter = Assert.Single(CounterRuleSet.GetCountersToMonitorFromAppConfig());
            Assert.Equal("Process", counter.Category);
            Assert.Equal("Thread Count", counter.Name);
            Assert.Equal(60, counter.High_Warn);
            Assert.Equal(180, counter.High_Error);
            Assert.Equal(0, counter.Low_Warn);
        }

        /// <summary>
        /// Keys match case-insensitively (LOW_WARN, Low_Error). A non-numeric threshold or a
        /// missing name rejects the rule, and so does the last case even though it has both
        /// category and name.
        /// </summary>
        [Theory]
        [InlineData("category=Memory;name=Available MBytes;LOW_WARN=500;Low_Error=100.5;", true)]
        [InlineData("category=Memory;name=Available MBytes;low_warn=lots;", false)]
        [InlineData("category=Memory;low_warn=5;", false)]
        [InlineData("category=Memory;name=Available MBytes", false)]
        public void Counter_rules_need_category_name_and_numeric_thresholds(string rule, bool ok)
        {
            Assert.Equal(ok, CounterRuleSet.TryParse(rule, out var parsed));
            if (ok) { Assert.Equal(100.5, parsed.Low_Error); Assert.Equal("Available MBytes", parsed.Name); }
        }

        [Fact]
        public void MergeSiblings_is_functional_when_enough_siblings_are()
        {
            var up = ServiceStatus.CreateFunctionalStatus(Guid.NewGuid(), 1, typeof(StatusTests));
            var down = ServiceStatus.CreateNotFunctionalStatus(Guid.NewGuid(), 2, typeof(StatusTests));

            // With the default strategy, one functional sibling out of two is enough, and the
            // merged status reports a minimum redundancy of 1. The trailing null sibling is
            // accepted without error.
            var anyUp = ServiceStatus.MergeSiblings(MergeStrategy.DefaultStrategy, up, down, null);
            Assert.True(anyUp.IsFunctional);
            Assert.Equal(1, anyUp.MinimumRedundancy);
            // Requiring all siblings makes the same pair non-functional, and a lone sibling under
            // AllRequired throws ArgumentException.
            Assert.False(ServiceStatus.MergeSiblings(MergeStrategy.Homogenous | MergeStrategy.AllRequired, up, down).IsFunctional);
            Assert.Throws<ArgumentException>(() => ServiceStatus.MergeSiblings(MergeStrategy.AllRequired, up));
        }
    }
}
