using System;
using System.Runtime.InteropServices;
using Sentry;

namespace Telsarel.ConsoleApps
{
    /// <summary>
    /// Provides common tools for working with the display, including showing success and error messages and defining verbosity within your console application.
    /// </summary>
    public static class DisplayUtils
    {
        /// <summary>
        /// Prefix used only by Log; DisplayVerbose marks verbose output by colour instead.
        /// </summary>
        private const string VerbosePrefix = "VERBOSE::";

        /// <summary>
        /// Indicates whether verbose messages are written to the console.
        /// </summary>
        public static bool Verbose { get; set; } = true;

        /// <summary>
        /// Retrieves the console window handle.
        /// </summary>
        /// <returns>Returns an <see cref="System.IntPtr"/>, the console window handle.</returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Combines a message and exception into a single string and writes it through <see cref="Log(string, object[])"/>.
        /// </summary>
        /// <param name="message">Specifies the message to be written.</param>
        /// <param name="exception">Specifies the exception to be written.</param>
        public static void Log(string message, Exception exception)
        {
            // Formatting or output failures are reported to Sentry and never propagate to the
            // caller.
            try
            {
                Log(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console with a verbose prefix when <see cref="Verbose"/> is true.
        /// </summary>
        /// <param name="message">Specifies a string format message of data to output for all verbose data.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void Log(string message = "", params object[] args)
        {
            // Write failures, such as a format string that does not match args, go to Sentry
            // instead of throwing.
            try
            {
                if (!Verbose)
                {
                    return;
                }

                // Formatting with string.Format only when args are given lets messages without
                // args contain literal braces.
                if (args != null && args.Length > 0)
                {
                    // The window check runs for each branch, so nothing is written when no console
                    // is attached.
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine("{0}{1}", VerbosePrefix, string.Format(message, args));
                    }
                }
                else if (!string.IsNullOrEmpty(message))
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine("{0}{1}", VerbosePrefix, message);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console when <see cref="Verbose"/> is true.
        /// </summary>
        /// <param name="message">Specifies a string of data to output for all verbose data.</param>
        /// <param name="exception">Specifies an exception to combine with the message.</param>
        public static void DisplayVerbose(string message, Exception exception)
        {
            try
            {
                DisplayVerbose(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified string to the console when <see cref="Verbose"/> is true.
        /// </summary>
        /// <param name="message">Specifies the format of data to be written to the console.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void DisplayVerbose(string message = "", params object[] args)
        {
            try
            {
                if (!Verbose)
                {
                    return;
                }

                // The colour is set before checking for a console; if a write throws, ResetColor
                // is skipped and the colour remains set.
                Console.ForegroundColor = ConsoleColor.DarkGray;
                if (args != null && args.Length > 0)
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        // With args, the message is a composite format string and braces in it
                        // must match the args.
                        Console.WriteLine(message, args);
                    }
                }
                else if (!string.IsNullOrEmpty(message))
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine(message);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine();
                }

                Console.ResetColor();
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted warning.
        /// </summary>
        /// <param name="message">Specifies the message to be written to the console.</param>
        /// <param name="exception">Specifies the exception to be written to the console.</param>
        public static void DisplayWarn(string message, Exception exception)
        {
            try
            {
                DisplayWarn(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted warning.
        /// </summary>
        /// <param name="message">Specifies a string of data to output for all warning data.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void DisplayWarn(string message = "", params object[] args)
        {
            try
            {
                // Unlike verbose output, warnings, info, errors and success messages ignore the
                // Verbose flag.
                Console.ForegroundColor = ConsoleColor.Yellow;
                if (args != null && args.Length > 0)
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine(message, args);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine(message);
                }

                // Restores the default colour so later output is not printed yellow.
                Console.ResetColor();

            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified string to the console.
        /// </summary>
        /// <param name="message">Specifies the message to be written to the console.</param>
        /// <param name="exception">Specifies an exception to combine with the message.</param>
        public static void DisplayInfo(string message, Exception exception)
        {
            try
            {
                DisplayInfo(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified string to the console.
        /// </summary>
        /// <param name="message">Specifies the format of data to be written to the console.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void DisplayInfo(string message = "", params object[] args)
        {
            try
            {
                if (args != null && args.Length > 0)
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine(message, args);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine(message);
                }
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted error message.
        /// </summary>
        /// <param name="message">Specifies the message to be written to the console.</param>
        /// <param name="exception">Specifies the exception to be written to the console.</param>
        public static void DisplayError(string message, Exception exception)
        {
            try
            {
                DisplayError(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted error message.
        /// </summary>
        /// <param name="message">Specifies the format of data to output for all error data.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void DisplayError(string message = "", params object[] args)
        {
            try
            {
                // Console colour is process-wide; it stays red if the write throws before
                // ResetColor.
                Console.ForegroundColor = ConsoleColor.Red;
                if (args != null && args.Length > 0)
                {

                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine(message, args);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine(message);
                }

                Console.ResetColor();
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted success message.
        /// </summary>
        /// <param name="message">Specifies the message to be written to the console.</param>
        /// <param name="exception">Specifies the exception to be written to the console.</param>
        public static void DisplaySuccess(string message, Exception exception)
        {
            try
            {
                DisplaySuccess(string.Format("{0}\n\nException={1}", message, exception));
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }

        /// <summary>
        /// Writes the specified message to the console as a formatted success message.
        /// </summary>
        /// <param name="message">Specifies the format of data to output for all success data.</param>
        /// <param name="args">Specifies the parameters to fill into the format message.</param>
        public static void DisplaySuccess(string message = "", params object[] args)
        {
            try
            {
                Console.ForegroundColor = ConsoleColor.Green;
                if (args != null && args.Length > 0)
                {
                    if (GetConsoleWindow() != IntPtr.Zero)
                    {
                        Console.WriteLine(message, args);
                    }
                }
                else if (GetConsoleWindow() != IntPtr.Zero)
                {
                    Console.WriteLine(message);
                }

                Console.ResetColor();
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }
        }
    }
}
