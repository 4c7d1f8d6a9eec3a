namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using Libraries.Entities.Enumerations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Telsarel.Libraries.Core.Utilities;
    using Telsarel.Libraries.Logging;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Libraries.Serialization.Json;
    using Telsarel.Products.Libraries.Contracts;
    using Utilities;

    /// <summary>
    /// Represents an installation of a WELBETOR target manifest on a device.
    /// </summary>
    public partial class Installation : IAuditedEntity
    {
    }
}
