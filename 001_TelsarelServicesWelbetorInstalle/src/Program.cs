/*
 * Runs a Windows Forms installer host whose dependency DLLs are embedded as manifest resources.
 * The static constructor runs before Main. It loads those resources and registers an
 * AssemblyResolve handler that serves them by name. Main attaches or creates a console when
 * arguments are given, and prints usage and exits on a help flag. Otherwise it runs App.Main
 * inside a Sentry session, reports any exception to Sentry, rethrows it and writes its message to
 * the console.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Sentry;
using Sentry.Extensibility;
using Sentry.Infrastructure;
using Telsarel.ConsoleApps;
using Telsarel.Services.Welbetor.Installer.UiHost;
using Telsarel.Services.Welbetor.Libraries;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    public class Program
    {
        /// <summary>
        /// Passing -1 to AttachConsole selects the parent process's console, so output goes to the
        /// shell that launched the app.
        /// </summary>
        private const int ParentProcessId = -1;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int pid);

        [DllImport("kernel32.dll")]
        static extern bool AllocConsole();

        public static void StartConsole()
        {
            // When there is no parent console to attach to, a new console window is allocated
            // instead.
            if (!AttachConsole(ParentProcessId))
                AllocConsole();
        }
        static Program()
        {
            // On app startup, load embedded assembly references.
            try
            {
                // Entries are keyed by full resource name, and a resource whose Assembly.Load
                // throws is skipped, so it never appears here.
                var assemblies = new Dictionary<string, Assembly>();
                Assembly thisAssembly = Assembly.GetExecutingAssembly();
                foreach ( string resName in thisAssembly.GetManifestResourceNames().Where( n => n.EndsWith( ".dll" ) ) )
                {
                    using ( Stream stream = thisAssembly.GetManifestResourceStream( resName ) )
                    {
                        if ( stream == null )
                            continue;

                        byte[] data = new byte[stream.Length];
                        stream.Read( data, 0, data.Length );
                        try
                        {
                            assemblies.Add( resName, Assembly.Load( data ) );
                        }
                        catch ( System.Exception )
                        {
                        }
                    }
                }

                AppDomain.CurrentDomain.AssemblyResolve += ( s, e ) =>
                {
                    string dllName = new AssemblyName( e.Name ).Name + ".dll";

                    if ( assemblies.TryGetValue( dllName, out var resObj ) )
                    {
                        return resObj as Assembly;
                    }

                    return null;
                };
            }
            catch ( Exception ex )
            {
                Console.WriteLine( "Exception: " + ex.Message );
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try 
            {
                // The console is set up only when arguments are passed, and any exception in this
                // block is swallowed so startup continues.
                if ( args != null && args.Any() )
                {
                    StartConsole();

                    if ( args.Contains( CliArgKeys.ArgKeyHelp ) || args.Contains( CliArgKeys.ArgKeyHelpShort ) )
                    {
                        Console.WriteLine( "Found arg requesting help..." );

                        App.DisplayUsage( null );

                        SendKeys.SendWait("{ENTER}");
                        
                        Environment.Exit( 0 );
                    }
                }
            }
            catch
            {
                //do nothing
            }

            try
            {
                Console.WriteLine( "Debugging sanity check..." );
                Console.WriteLine( "Installer Version: 2.0.1060.609" );
                Console.WriteLine( "Build Environment: A1" );

                // The value returned by SentrySdk.Init is disposed at the end of this using block,
                // which closes the SDK.
                using ( SentrySdk.Init( o => 
                {
                    o.Dsn = "https://examplePublicKey@sentry.example/0";
                    o.Environment = "production";
                    o.DiagnosticLevel = SentryLevel.Debug;      
                    o.DiagnosticLogger = new TraceDiagnosticLogger( SentryLevel.Debug );
                } ) )
                {
                    try
                    {
                        App.Main();
                    }
                    catch ( Exception ex )
                    {
                        SentryLogger.CaptureException( ex );
                        // Rethrowing after the Sentry capture lets the outer handler print the
                        // exception message.
                        throw;
                    }
                }
            }
            catch ( Exception ex )
            {
                Console.WriteLine( "Exception: " + ex.Message );
            }
        }
    }
}
