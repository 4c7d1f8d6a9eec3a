using System;

namespace Telsarel.Libraries.Logging
{
    /// <summary>
    /// No AttributeUsage is given, so the attribute's defaults apply: any target and at most one
    /// per member. ReplacementCharacter defaults to '*' when only a pattern is given.
    /// </summary>
    public class FieldMaskAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the Pattern that the field's value should be scanned for when masking while logging.  For example, a masking field format might be "XXXX-000-####".  Anything with an 'x' in that corresponding pattern should appear how it is masked.  Anything that has a '0' will be masked from logging to show only the remaining characters.  That is, the number of's specified will be masked, in that location.  If a '#' appears, the appropriate field's reference value will be used to fill that space in.
        /// </summary>
        public string ReplacementPattern { get; set; }

        /// <summary>
        /// Gets or sets the character that is to be used to mask logging of the value contained within the field.  Default is '*'
        /// </summary>
        public char ReplacementCharacter { get; set; }

        public FieldMaskAttribute(string replacementPattern, char replacementCharacter = '*')
        {
            ReplacementPattern = replacementPattern;
            ReplacementCharacter = replacementCharacter;
        }
    }
}
