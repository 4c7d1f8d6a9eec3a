using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;

/// <summary>
/// Validates JSON against a schema while accepting strings that parse as the integer or boolean the
/// schema expects, such as "65000" or "true".
/// </summary>
public class FlexibleSchemaValidator
{
    private readonly JSchema _schema;

    public FlexibleSchemaValidator(JSchema schema)
    {
        _schema = schema ?? throw new ArgumentNullException(nameof(schema));
    }

    public bool IsValid(JsonReader reader, out string errorMessage)
    {
        var errors = new List<string>();

        var validatingReader = new JSchemaValidatingReader(reader)
        {
            Schema = _schema
        };

        // Errors are collected rather than thrown, so one read reports every mismatch at once,
        // joined with "; ".
        validatingReader.ValidationEventHandler += (sender, args) =>
        {
            // Only process actual schema mismatch errors
            if (args.ValidationError.Schema != null)
            {
                // Check if this is a flexible type match (e.g., string "65000" where we expect integer)
                if (TryHandleFlexibleTypes(args.ValidationError, out bool isFlexibleMatch))
                {
                    // TryHandleFlexibleTypes only returns true when it also sets isFlexibleMatch,
                    // so this branch never adds an error.
                    if (!isFlexibleMatch) // Only add if truly invalid and non-flexible
                        errors.Add(args.ValidationError.Message);
                    return;
                }

                // Otherwise, treat as a real validation failure
                errors.Add(args.ValidationError.Message);
            }
        };

        try
        {
            // Reading to the end drives validation; the handler runs during Read, so errors are
            // complete only after the loop.
            while (validatingReader.Read()) { }
        }
        catch (JsonReaderException ex)
        {
            // Malformed JSON stops the read early, so any schema errors already collected are
            // dropped in favour of this message.
            errorMessage = "Invalid JSON: " + ex.Message;
            return false;
        }

        // With no errors the message is an empty string, not null.
        errorMessage = string.Join("; ", errors);
        return errors.Count == 0;
    }

    /// <summary>
    /// Returns true only when the value is a string that parses as the schema's integer or boolean
    /// type; handled then equals the return value.
    /// </summary>
    private bool TryHandleFlexibleTypes(ValidationError error, out bool handled)
    {
        handled = false;

        // We want to handle common JSON typing issues like number as string or boolean as string.
        var actualType = error.Schema.Type;
        var actualValue = error.Value;

        // Errors without a single declared type, or without a value, fall through as real
        // failures.
        if (actualType == null || actualValue == null)
            return false;

        switch (actualType.Value)
        {
            case JSchemaType.Integer:
                // int.TryParse limits accepted strings to the Int32 range, so "3000000000" is
                // still reported as an error.
                if (actualValue.GetType() == typeof(string) && int.TryParse(actualValue.ToString(), out _))
                {
                    handled = true;
                    return true; // this is okay - we can treat it as an integer
                }
                break;

            case JSchemaType.Boolean:
                if (actualValue.GetType() == typeof(string) && bool.TryParse(actualValue.ToString(), out _))
                {
                    handled = true;
                    return true; // this is okay -- we can treat it as a boolean.
                }
                break;

            default:
                break;
        }

        return false;
    }


}
