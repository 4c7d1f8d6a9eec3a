/*
 * Checks that ToLog writes a dictionary as braces with key=value pairs and a nested list as
 * brackets with comma-separated items.
 */
using System.Collections.Generic;
using Telsarel.Libraries.Logging;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class LogFormatterTests
    {
        [Fact]
        public void ToLog_renders_dictionaries_and_lists()
        {
            var value = new Dictionary<string, object> { { "a", new List<int> { 1, 2 } } };
            Assert.Equal("{a=[1, 2]}", value.ToLog());
        }
    }
}
