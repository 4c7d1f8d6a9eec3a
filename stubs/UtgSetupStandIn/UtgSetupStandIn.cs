// Stand-in for utg2setup.exe, the UTG setup program (not the real one): appends its command line to
// utg2setup.args.log next to itself, one line per run, and exits 0.
using System;
using System.IO;
using System.Linq;

namespace UtgSetupStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var recordFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "utg2setup.args.log");
            File.AppendAllText(recordFile, string.Join(" ", args.Select(Quote)) + Environment.NewLine);
            return 0;
        }

        private static string Quote(string arg)
        {
            return arg.Length == 0 || arg.Any(char.IsWhiteSpace) || arg.Contains("\"") ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg;
        }
    }
}
