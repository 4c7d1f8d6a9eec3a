namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    using System.Reflection;
    using Newtonsoft.Json;
    using Telsarel.Libraries.Logging;
    using Telsarel.Products.Libraries.Contracts;

    public partial class ComponentConfig : DynamicConfigBase, IAuditedEntity
    {
        /// <summary>
        /// In a static initializer, DeclaringType resolves to ComponentConfig, so logs are named
        /// for this type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ComponentConfig()
        {
        }

        #region Internal members

        /// <summary>
        /// The copy comes back untyped, as a JSON token tree such as a JObject, not as an instance
        /// of the source's own type.
        /// </summary>
        internal object CloneObject(dynamic source)
        {
            //If the source is null then simply return null
            if (source == null)
            {
                return null;
            }

            //We're going to use Newton Soft to serialize this and build a copy
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source));
        }
        #endregion Internal members
    }
}
