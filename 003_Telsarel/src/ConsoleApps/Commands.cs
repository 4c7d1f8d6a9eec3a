using System;
using System.Linq;
using System.Reflection;
using Telsarel.Libraries.Logging;

namespace Telsarel.ConsoleApps
{
    /// <summary>
    /// Provides common tools for interpreting, preparing, and sending commands.
    /// </summary>
    public static class Commands
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Indicates a null command was given.
        /// </summary>
        public const string NOOP = "NOOP";
        /// <summary>
        /// Indicates an exit command was given.
        /// May indicate a 'q' was given as a shortcut for exit.
        /// </summary>
        public const string EXIT = "EXIT";
        /// <summary>
        /// Indicates a help (shortcut) command was given.
        /// May indicate an 'h' or '?' was given as a shortcut for help.
        /// </summary>
        public const string HELP = "HELP";
        /// <summary>
        /// Indicates an unknown command was given.
        /// </summary>
        public const string UNKNOWN = "UNKNOWN";

        /// <summary>
        /// Maps raw input to a command name. Exit and help shortcuts are matched before parsing, so
        /// they win even if listed in availableCommands. args stays null when no arguments follow.
        /// </summary>
        public static string GetCommand(string[] availableCommands, string userInput, out string[] args)
        {
            args = null;

            if (string.IsNullOrWhiteSpace(userInput))
                return NOOP;

            var userInputLower = userInput.ToLower().Trim();

            if (userInputLower == "q" || userInputLower == "exit")
                return EXIT;

            if (userInputLower == "help" || userInputLower == "?" || userInputLower == "h")
                return HELP;

            // Whitespace is collapsed and spaces around commas and semicolons are removed so "cmd
            // a, b" gives two args rather than an empty one.
            var escapedInput = userInput.EscapeDelimiters(true);
            var inputArray = escapedInput.Replace(", ", ",").Replace("; ", ";").Replace(" ,", ",").Replace(" ;", ";").Split(new char[] { ' ', ',', ';' });
            // String.Split never returns null or an empty array, so the NOOP path here is not
            // reached for non-blank input.
            if (inputArray == null || inputArray.Length == 0)
                return NOOP;

            // availableCommands must be lowercase, because only the input is lowered before the
            // comparison.
            if (!availableCommands.Contains(inputArray[0].ToLower()))
                return UNKNOWN;

            if (inputArray.Length == 1)
                return inputArray[0].ToLower();

            args = new string[inputArray.Length - 1];
            Array.Copy(inputArray, 1, args, 0, inputArray.Length - 1);
            // Placeholders are restored only after splitting, so quoted delimiters stay inside one
            // argument.
            for (var i = 0; i < args.Length; ++i)
                args[i] = args[i].UnescapeDelimiters();

            return inputArray[0].ToLower();
        }
    }
}
