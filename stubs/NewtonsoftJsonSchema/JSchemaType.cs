// Replacement for the Newtonsoft.Json.Schema package, which this project may not use (AGPL or paid): only the members
// that Telsarel.Services.Welbetor.Libraries calls; parsing and validation are handed on to NJsonSchema (MIT).
using System;

namespace Newtonsoft.Json.Schema
{
    [Flags]
    public enum JSchemaType
    {
        None = 0,
        String = 1,
        Number = 2,
        Integer = 4,
        Boolean = 8,
        Object = 16,
        Array = 32,
        Null = 64
    }
}
