/*
 * Masks the text of one property or field for logging, using a pattern and replacement character
 * taken from a FieldMaskAttribute. The constructor parses the pattern once into a small SyntaxNode
 * tree that holds how many leading and trailing characters stay visible. Mask then reads the
 * member's value by reflection, formats it as a string and replaces everything between those ends
 * with the mask character. The pattern "*" instead returns a fixed 16-asterisk string, and values
 * that parse as a GUID keep their hyphens.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Telsarel.Libraries.Logging
{
    public class FieldMasker
    {
        public const byte GUID_MASK_CHARACTER_BYTE_CODE = 0x0000;
        public const string FULL_MASK_PATTERN = "*";
        /// <summary>
        /// Fixed result for the "*" pattern, whatever the value's length.
        /// Logger.CardNumberReplacementRegex also uses it.
        /// </summary>
        public const string FULL_MASK_REPLACEMENT = "****************";
        static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string _pattern;
        private char _maskCharacter;
        private SyntaxNode syntaxTreeRoot;

        /// <summary>
        /// The pattern is parsed here, so an invalid pattern throws ArgumentException when the
        /// masker is built rather than when Mask runs.
        /// </summary>
        public FieldMasker(FieldMaskAttribute fieldMask)
        {
            Logger.Info(String.Format("{0}: Begin, Args: fieldMask: {1}", MethodBase.GetCurrentMethod().Name, fieldMask));

            try
            {
                _pattern = fieldMask.ReplacementPattern;
                _maskCharacter = fieldMask.ReplacementCharacter;

                ParsePattern(_pattern);
            }
            finally
            {
                Logger.Info(String.Format("{0}: End", MethodBase.GetCurrentMethod().Name));
            }
        }

        private void ParsePattern(string pattern)
        {
            Logger.Info(String.Format("{0}: Begin, Args: pattern: {1}", MethodBase.GetCurrentMethod().Name, pattern));

            try
            {
                this.syntaxTreeRoot = GetSyntaxTree(pattern);
            }
            finally
            {
                Logger.Info(String.Format("{0}: End", MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// Builds a three-node tree: a wildcard root, a left node holding the count of leading
        /// characters to keep, and a right node holding the count of trailing ones. Examples: "4*4"
        /// keeps 4 and 4, "*4" keeps 0 and 4, "6*" keeps 6 and 0, and "*" keeps 0 and 0.
        /// </summary>
        private SyntaxNode GetSyntaxTree(string pattern)
        {
            Logger.Info(String.Format("{0}: Begin, Args: pattern: {1}", MethodBase.GetCurrentMethod().Name, pattern));

            try
            {
                SyntaxNode root = new SyntaxNode() { Token = TokenType.Wildcard, value = "*" };

                if (String.IsNullOrWhiteSpace(pattern))
                    throw new ArgumentException("pattern", "The replacement pattern is null or empty. This is an invalid input. The pattern must be of form '*', 'n*n', '*n', or 'n*' where 'n' is a number and '*' is any non-digit character.");

                // Only one wildcard is allowed. Splitting on "*" must give exactly two pieces, so
                // "**" or "1*2*3" gives three and throws.
                if(pattern.Contains(FULL_MASK_PATTERN) == false)
                    throw new ArgumentException("The provided pattern contains no wildcard character. This is an invalid replacement pattern.");

                //Split the pattern into left and right
                string[] tokens = pattern.Split(Char.Parse(FieldMasker.FULL_MASK_PATTERN));
                
                //If the left and right are not empty, parse them into integers, anything other than * should be an integer
                if (tokens.Length != 2)
                    throw new ArgumentException("The provided pattern is not of form: '*' 'n*' '*n' or 'n*n'");


                //Left hand side of the wildcard
                if (String.IsNullOrWhiteSpace(tokens[0]) == false)
                {
                    Int32 left;
                    
                    // Each side must parse as a whole Int32, so text such as "a*" or "4x*" throws.
                    if(Int32.TryParse(tokens[0], out left) == false)
                        throw new ArgumentException("The provided pattern is not of form: '*' 'n*' '*n' or 'n*n'");

                    SyntaxNode leftBranch = new SyntaxNode() { Token = TokenType.Prefix, value = left };

                    //Attach the branch on the left hand side
                    root.left = leftBranch;
                }
                else
                {
                    // A blank side becomes 0, so Mask keeps no characters on that side.
                    SyntaxNode leftBranch = new SyntaxNode() { Token = TokenType.Prefix, value = 0 };
                    root.left = leftBranch;
                }

                //Right hand side of the wildcard
                if (String.IsNullOrWhiteSpace(tokens[1]) == false)
                {
                    Int32 right;

                    if (Int32.TryParse(tokens[1], out right) == false)
                        throw new ArgumentException("The provided pattern is not of form: '*' 'n*' '*n' or 'n*n'");

                    SyntaxNode rightBranch = new SyntaxNode() { Token = TokenType.Prefix, value = right };

                    //Attach the branch on the right hand side
                    root.right = rightBranch;
                }
                else
                {
                    SyntaxNode rightBranch = new SyntaxNode() { Token = TokenType.Prefix, value = 0 };
                    root.right = rightBranch;
                }

                return root;
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred.", ex);
                throw;
            }
            finally
            {
                Logger.Info(String.Format("{0}: End", MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// Reads the member's value from objectToFormat by reflection and masks its middle. A null
        /// value formats as an empty string and returns null. A whitespace value comes back
        /// unchanged, or as the empty-GUID string when the property is typed Guid.
        /// </summary>
        public string Mask(MemberInfo member, object objectToFormat)
        {
            Logger.Info(String.Format("{0}: Begin", MethodBase.GetCurrentMethod().Name));

            try
            {
                // This check runs before the value is read, so the "*" pattern returns 16
                // asterisks even for null values.
                if (_pattern.Equals(FULL_MASK_PATTERN))
                    return FieldMasker.FULL_MASK_REPLACEMENT;

                String memberValue = null;

                if (member is PropertyInfo)
                    memberValue = String.Format("{0}", ((PropertyInfo)member).GetValue(objectToFormat));

                if (member is FieldInfo)
                    memberValue = String.Format("{0}", ((FieldInfo)member).GetValue(objectToFormat));

                if (memberValue == String.Empty)
                    return null;

                if(String.IsNullOrWhiteSpace(memberValue))
                {
                    //Check if this is actually a type of Guid
                    if((member as PropertyInfo)?.PropertyType == typeof(Guid))
                    {
                        return Guid.Empty.ToString();
                    }

                    return memberValue;
                }

                int inputLength = memberValue.Length;
                char[] inputCharacterArray = memberValue.ToCharArray();
                char[] replacementCharacterArray = new char[inputLength];

                for (int position = 0; position < inputCharacterArray.Length; position++)
                {
                    // Position p is kept when p < left or p > length - right - 1. Example with
                    // "4*4" on a 16-character value: positions 0-3 and 12-15 are kept, and 4-11
                    // take the mask character. When left + right reaches the length, as with "4*4"
                    // on 6 characters, nothing is masked.
                    if (position < (int)syntaxTreeRoot.left.value || position > (inputLength - (int)syntaxTreeRoot.right.value - 1))
                    {
                        replacementCharacterArray[position] = inputCharacterArray[position];
                    }
                    else
                    {
                        replacementCharacterArray[position] = _maskCharacter;
                    }
                }

                Guid temp;

                // When the original value parses as a GUID, the hyphen positions of the
                // 36-character form are put back. For example, "4*4" on a GUID keeps the first and
                // last 4 characters and shows hyphens at 8, 13, 18 and 23.
                if(Guid.TryParse(memberValue, out temp))
                {
                    replacementCharacterArray[8] = '-';
                    replacementCharacterArray[13] = '-';
                    replacementCharacterArray[18] = '-';
                    replacementCharacterArray[23] = '-';
                }

                return new String(replacementCharacterArray);
            }
            catch (Exception ex)
            {
                Logger.Info("An error occurred.", ex);
                throw;
            }
            finally
            {
                Logger.Info(String.Format("{0}: End", MethodBase.GetCurrentMethod().Name));
            }
        }
    }

    /// <summary>
    /// Tree node built by FieldMasker. On the root, value holds the "*" text; on the two children
    /// it holds an int count.
    /// </summary>
    class SyntaxNode
    {
        internal TokenType Token;
        internal object value;
        internal SyntaxNode left;
        internal SyntaxNode right;
    }
}
