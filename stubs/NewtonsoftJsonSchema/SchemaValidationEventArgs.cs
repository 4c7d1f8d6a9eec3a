// Replacement for the Newtonsoft.Json.Schema package, which this project may not use (AGPL or paid): only the members
// that Telsarel.Services.Welbetor.Libraries calls; parsing and validation are handed on to NJsonSchema (MIT).
using System;

namespace Newtonsoft.Json.Schema
{
    public delegate void SchemaValidationEventHandler(object sender, SchemaValidationEventArgs e);

    public class SchemaValidationEventArgs : EventArgs
    {
        internal SchemaValidationEventArgs(ValidationError validationError)
        {
            ValidationError = validationError;
        }

        public ValidationError ValidationError { get; }
    }
}
