namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using Libraries.Entities.Enumerations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Telsarel.Libraries.Logging;
    using Telsarel.Libraries.Mapping;
    using Telsarel.Products.Libraries.Contracts;

    /// <summary>
    /// Represents an installation of a WELBETOR target manifest on a device.
    /// </summary>
    public partial class Installation : IAuditedEntity
    {
    }
}
