/*
 * Tests the console helpers. ArgUtils turns a key list and raw arguments into a container that is
 * queried by one or several equivalent keys. Commands.GetCommand maps a typed line to a command
 * name and its arguments, and DisplayUtils writes messages. Each test builds its input inline and
 * checks only what comes back to it.
 */
using System;
using Telsarel.ConsoleApps;
using Xunit;

namespace Telsarel.Tests.ConsoleApps
{
    public class ConsoleAppTests
    {
        /// <summary>
        /// "--vid" appears twice here, yet PrintKeyValues lists it once, so a repeated key
        /// collapses into one entry.
        /// </summary>
        private static readonly string[] Keys = { "--vid", "--name", "-v", "--verbose", "--help", "--vid" };

        [Fact]
        public void CreateArgContainer_collects_values_per_key_ignoring_case()
        {
            // "--VID" fills "--vid" regardless of case. "a,b;\"c,d\"" splits on commas and
            // semicolons but not inside quotes, "x y" stays whole, and the second "--name" appends
            // "e" to the same list.
            var args = ArgUtils.CreateArgContainer(Keys, new[] { "--VID", "123", "--name", "a,b;\"c,d\"", "x y", "-v", "--name", "e" });

            Assert.True(args.HasKey("--vid"));
            Assert.True(args.HasKey("--help", "--Verbose", "-V"));
            Assert.False(args.HasKey("--help"));
            Assert.Equal(new[] { "123" }, args.GetValue("--Vid"));
            Assert.Equal(new[] { "a", "b", "\"c,d\"", "x y", "e" }, args.GetValue("--name"));
            // "-v" was given without values, so it yields an empty array; null comes back only for
            // keys that were never given.
            Assert.Empty(args.GetValue("-v", "--verbose"));
            Assert.Null(args.GetValue("--help"));
            Assert.Equal("{--vid=[123], --name=[a, b, \"c,d\", x y, e], -v=[], --verbose=null, --help=null}", args.PrintKeyValues());
        }

        [Fact]
        public void Equivalent_keys_given_twice_are_refused()
        {
            var args = ArgUtils.CreateArgContainer(Keys, new[] { "-v", "--verbose" });
            // Asking for -v and --verbose together when the arguments supplied both throws instead
            // of merging them.
            Assert.Throws<InvalidOperationException>(() => args.GetValue("-v", "--verbose"));
        }

        [Theory]
        [InlineData("", "NOOP", null)]
        [InlineData(" Q ", "EXIT", null)]
        [InlineData("exit", "EXIT", null)]
        [InlineData("?", "HELP", null)]
        [InlineData("h", "HELP", null)]
        [InlineData("bogus 1", "UNKNOWN", null)]
        [InlineData("LIST", "list", null)]
        [InlineData("list a, b;c", "list", new[] { "a", "b", "c" })]
        [InlineData("send  \"a b\",  x", "send", new[] { "\"a b\"", "x" })]
        public void GetCommand_maps_input_to_a_command_and_its_arguments(string input, string command, string[] arguments)
        {
            // Input is trimmed and matched ignoring case, and a known command comes back spelled
            // as in the list. Arguments split on commas or semicolons with spaces trimmed, quoted
            // text keeps its quotes, and the arguments are null when there are none.
            Assert.Equal(command, Commands.GetCommand(new[] { "list", "send" }, input, out var args));
            Assert.Equal(arguments, args);
        }

        [Fact]
        public void Display_methods_never_throw_even_with_bad_formats_or_no_console()
        {
            // Verbose is static and is set so DisplayVerbose formats its text. The calls include a
            // format with too few arguments and a malformed placeholder, and the test passes as
            // long as nothing throws.
            DisplayUtils.Verbose = true;
            DisplayUtils.Log("log {0}", 1);
            DisplayUtils.DisplayVerbose("verbose {0} {1}", 1);
            DisplayUtils.DisplayInfo("info", new Exception("x"));
            DisplayUtils.DisplayWarn("warn {0}", "w");
            DisplayUtils.DisplayError("error {x}", 1);
            DisplayUtils.DisplaySuccess("done");
        }
    }
}
