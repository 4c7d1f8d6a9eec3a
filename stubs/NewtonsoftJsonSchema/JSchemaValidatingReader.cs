// Replacement for the Newtonsoft.Json.Schema package, which this project may not use (AGPL or paid): only the members
// that Telsarel.Services.Welbetor.Libraries calls; parsing and validation are handed on to NJsonSchema (MIT).
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Schema
{
    /// <summary>
    /// Reads JSON from another reader and raises ValidationEventHandler for each mismatch with Schema. The first Read
    /// loads the whole value (malformed JSON throws JsonReaderException there) and validates it; the tokens are then
    /// handed on one by one.
    /// </summary>
    public class JSchemaValidatingReader : JsonReader
    {
        private readonly JsonReader _reader;
        private JsonReader _validatedReader;

        public JSchemaValidatingReader(JsonReader reader)
        {
            _reader = reader;
        }

        public JSchema Schema { get; set; }

        public event SchemaValidationEventHandler ValidationEventHandler;

        public override bool Read()
        {
            if (_validatedReader == null)
            {
                var token = JToken.ReadFrom(_reader);
                foreach (var error in Schema.Inner.Validate(token))
                    ValidationEventHandler?.Invoke(this, new SchemaValidationEventArgs(new ValidationError(error)));
                _validatedReader = token.CreateReader();
            }

            if (!_validatedReader.Read())
                return false;

            SetToken(_validatedReader.TokenType, _validatedReader.Value);
            return true;
        }
    }
}
