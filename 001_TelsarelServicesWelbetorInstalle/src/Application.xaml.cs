/*
 * Declares the WPF application class as partial and gives it one static logger, named after the
 * App type through reflection, so that log entries written from App are attributed to that class.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.IO.Compression;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Telsarel.Fortress.Libraries;
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class App : Application
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
