// Replacement for the Newtonsoft.Json.Schema package, which this project may not use (AGPL or paid): only the members
// that Telsarel.Services.Welbetor.Libraries calls; parsing and validation are handed on to NJsonSchema (MIT).
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// One schema mismatch, taken from an NJsonSchema validation error.
    /// </summary>
    public class ValidationError
    {
        internal ValidationError(NJsonSchema.Validation.ValidationError error)
        {
            Message = error.ToString();
            Schema = error.Schema == null ? null : new JSchema(error.Schema);
            Value = (error.Token as JValue)?.Value;
        }

        /// <summary>
        /// The kind of mismatch and the path of the value, e.g. "IntegerExpected: #/port".
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The (sub)schema the value failed.
        /// </summary>
        public JSchema Schema { get; }

        /// <summary>
        /// The failing value when it is a plain value (string, number, boolean), else null.
        /// </summary>
        public object Value { get; }
    }
}
