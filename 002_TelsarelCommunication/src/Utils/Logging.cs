/*
 * Keeps one shared log4net logger for the library. The first time Logging is used, log4net is
 * configured from XML configuration and a version string and file timestamp are logged. Helpers
 * write the calling member and line to the console and log process memory figures.
 * StandardHeadersAndTypes collects constant names for headers and message types.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Telsarel.Communication.Utils
{
    public static class Logging
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so the logger is
        /// already assigned when LogBayonetAssemblyInfo writes through Logger.
        /// </summary>
        internal static ILog log = LogManager.GetLogger("Bayonet.Logger");

        static Logging()
        {            
            // Configuration comes before the first write, so the startup lines go to the
            // configured appenders.
            log4net.Config.XmlConfigurator.Configure();
            LogBayonetAssemblyInfo();
        }

        private static void LogBayonetAssemblyInfo()
        {
            string v = "2.0.1060.609";
            // This is the last write time of the executing assembly's file on disk.
            DateTime t = System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location);

            Logger.Info(string.Format("Bayonet Assembly Version: {0}", v));
            Logger.Info(string.Format("Bayonet Assembly Timestamp: {0}", t));
        }

        public static ILog Logger
        {
            get { return log; }
            // The field is static, so replacing it changes the logger for every later caller in
            // the process.
            set { log = value; }
        }

        /// <summary>
        /// When the arguments are left out, the compiler fills in line and caller from each call
        /// site.
        /// </summary>
        public static void LogCallerAndLine([CallerLineNumber]int line = 0, [CallerMemberName]string caller = null)
        {
            // This is used for debugging
            Console.WriteLine("Line: {0} Caller: {1}", line, caller);
        }

        public static void LogMemoryUsage()
        {
            try
            {
                var proc = Process.GetCurrentProcess();
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Process Name: {0}", proc.ProcessName));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Peak Paged Memory: {0}", proc.PeakPagedMemorySize64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Peak Physical Memory Usage: {0}", proc.PeakWorkingSet64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Peak Virtual Memory Usage: {0}", proc.PeakVirtualMemorySize64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Current Paged Memory Size: {0}", proc.PagedMemorySize64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Physical Memory Usage: {0}", proc.WorkingSet64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Virtual Memory Usage: {0}", proc.VirtualMemorySize64));
                Logger.Info(string.Format("PROCESS_MEMORY_PROFILE::Number of Threads: {0}", proc.Threads.Count));
            }
            catch
            {
                //do nothing
            }
        }
    }

    public sealed class StandardHeadersAndTypes
    {
        public const string REMOTE_IP_ADDRESS = "REMOTE_IP_ADDRESS";
        public const string REMOTE_PORT_ADDRESS = "REMOTE_PORT_ADDRESS";
        public const string CONNECT_REQUEST_TYPE = "CONNECT_REQUEST_TYPE";
        public const string CONNECT_REQUEST_RESPONSE_TYPE = "CONNECT_REQUEST_RESPONSE_TYPE";
        public const string PENDING_SHUTDOWN_TYPE = "PENDING_SHUTDOWN";
        public const string IS_ALIVE_TYPE = "PACKET_STACK_IS_ALIVE";
        public const string ISREQUEST_HEADER = "IS_REQUEST";
        public const string ISRESPONSE_HEADER = "IS_RESPONSE";

        internal const string BAYONET_INTERNAL = "BAYONET_INTERNAL_MESSAGE";
    }
}
