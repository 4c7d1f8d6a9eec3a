// Stand-in for agent.exe, the Welbetor agent (not the real agent): appends its command line to
// agent.args.log next to itself, one line per run, and exits 0.
using System;
using System.IO;
using System.Linq;

namespace AgentStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var recordFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent.args.log");
            File.AppendAllText(recordFile, string.Join(" ", args.Select(Quote)) + Environment.NewLine);
            return 0;
        }

        private static string Quote(string arg)
        {
            return arg.Length == 0 || arg.Any(char.IsWhiteSpace) || arg.Contains("\"") ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg;
        }
    }
}
