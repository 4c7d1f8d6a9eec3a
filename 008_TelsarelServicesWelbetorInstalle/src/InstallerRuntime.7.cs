using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Libraries.FileTransfer;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Notifications;
using Telsarel.Services.Welbetor.Libraries.Contracts;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;
using Telsarel.Services.Welbetor.Libraries.Support;
using Task = Telsarel.ConsoleApps.Task;

namespace Telsarel.Services.Welbetor.Installer
{
  public partial class InstallerRuntime
  {
  }
}
