// Replacement for the Newtonsoft.Json.Schema package, which this project may not use (AGPL or paid): only the members
// that Telsarel.Services.Welbetor.Libraries calls; parsing and validation are handed on to NJsonSchema (MIT).
using System.Threading.Tasks;
using NJsonSchema;
using NJsonSchemaDocument = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// A JSON schema, held as the NJsonSchema schema it was parsed into.
    /// </summary>
    public class JSchema
    {
        internal JSchema(NJsonSchemaDocument schema)
        {
            Inner = schema;
        }

        internal NJsonSchemaDocument Inner { get; }

        /// <summary>
        /// The schema's declared type, or null when it declares none.
        /// </summary>
        public JSchemaType? Type
        {
            get
            {
                var type = Inner.ActualSchema.Type;
                if (type == JsonObjectType.None)
                    return null;

                var result = JSchemaType.None;
                if (type.HasFlag(JsonObjectType.String)) result |= JSchemaType.String;
                if (type.HasFlag(JsonObjectType.Number)) result |= JSchemaType.Number;
                if (type.HasFlag(JsonObjectType.Integer)) result |= JSchemaType.Integer;
                if (type.HasFlag(JsonObjectType.Boolean)) result |= JSchemaType.Boolean;
                if (type.HasFlag(JsonObjectType.Object)) result |= JSchemaType.Object;
                if (type.HasFlag(JsonObjectType.Array)) result |= JSchemaType.Array;
                if (type.HasFlag(JsonObjectType.Null)) result |= JSchemaType.Null;
                return result;
            }
        }

        /// <summary>
        /// Parses schema JSON text. Run on the thread pool so that a caller's synchronization context cannot block it.
        /// </summary>
        public static JSchema Parse(string json)
        {
            return new JSchema(Task.Run(() => NJsonSchemaDocument.FromJsonAsync(json)).GetAwaiter().GetResult());
        }
    }
}
