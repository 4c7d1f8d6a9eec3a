/*
 * Covers attribute-driven object validation and the argument guard extensions. ClassValidator
 * collects every failing rule into one message rather than stopping at the first. Guards throw
 * ArgumentNullException for null and ArgumentOutOfRangeException for empty, blank or out-of-range
 * values. The convert guards parse a string to the target type before checking it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Telsarel.Libraries.Arguments;
using Telsarel.Libraries.Validation;
using Xunit;

namespace Telsarel.Tests.Libraries
{
    public class GuardValidationTests
    {
        public class Options
        {
            [Required] public string Name { get; set; }
            [MinValue(1), MaxValue(10)] public int Retries { get; set; }
            [CollectionNotEmpty] public List<string> Hosts { get; set; }
        }

        [Fact]
        public void ClassValidator_lists_every_failed_rule()
        {
            // A Retries value of 10 sits on the inclusive upper bound and passes, and on success
            // the message is null.
            Assert.True(ClassValidator.TryValidate(new Options { Name = "a", Retries = 10, Hosts = new List<string> { "h" } }, out var none));
            Assert.Null(none);

            // All three failures appear in one message, with the range and collection messages
            // each ending in a comma separator. A null object counts as valid.
            Assert.False(ClassValidator.TryValidate(new Options { Retries = 11, Hosts = new List<string>() }, out var message));
            Assert.Contains("Name field is required", message);
            Assert.Contains("Retries must be less than or equal to 10.,", message);
            Assert.Contains("Hosts must contain at least 1 item.,", message);
            Assert.True(ClassValidator.TryValidate(null, out _));
        }

        [Theory]
        [InlineData("5", 5, null)]
        [InlineData("0", 0, typeof(ArgumentOutOfRangeException))]
        [InlineData("-3", 0, typeof(ArgumentOutOfRangeException))]
        [InlineData("abc", 0, typeof(ArgumentException))]
        public void Converted_arguments_must_be_above_default(string value, int expected, Type error)
        {
            if (error == null) { Assert.Equal(expected, value.ConvertWithGuardAgainstLessThanOrEqualToDefault<int>("n")); }
            else { Assert.IsType(error, Record.Exception(() => value.ConvertWithGuardAgainstLessThanOrEqualToDefault<int>("n"))); }
        }

        [Fact]
        public void Guards_throw_for_null_blank_and_default_values()
        {
            Assert.Throws<ArgumentNullException>(() => ((string)null).GuardAgainstNull("s"));
            Assert.Throws<ArgumentOutOfRangeException>(() => "".GuardAgainstNullOrEmpty("s"));
            Assert.Throws<ArgumentOutOfRangeException>(() => " \t".GuardAgainstNullOrWhiteSpace("s"));
            Assert.Throws<ArgumentOutOfRangeException>(() => Guid.Empty.GuardAgainstNullOrDefault("g"));
            Assert.Throws<ArgumentOutOfRangeException>(() => (-1).GuardAgainstLessThanDefault("i"));
            // Each guard compares against default: 1 is greater and 0 is equal, so both throw. The
            // last two calls are expected to pass without throwing.
            Assert.Throws<ArgumentOutOfRangeException>(() => 1.GuardAgainstGreaterThanDefault("i"));
            Assert.Throws<ArgumentOutOfRangeException>(() => 0.GuardAgainstGreaterThanOrEqualToDefault("i"));
            Assert.Throws<ArgumentNullException>(() => ((string)null).ConvertWithGuardAgainstNullOrDefault<Guid>("g"));
            Assert.Equal(new Guid("11223344-5566-7788-99aa-bbccddeeff00"), "11223344-5566-7788-99aa-bbccddeeff00".ConvertWithGuardAgainstNullOrDefault<Guid>("g"));
            0.GuardAgainstLessThanDefault("i");
            "x".GuardAgainstNullOrWhiteSpace("s");
        }
    }
}
