/*
 * Hashes passwords with a salt and checks a candidate password against configurable policy
 * settings. ComputeHash chooses a scheme from the salt version: either SHA-512 over the salt
 * followed by the password, or a separate SHA-2 helper. ValidatePassword applies the enabled rules
 * in a fixed order: length, letters, digits, upper case, lower case, special characters, username,
 * and then recent history. It returns at the first failure with Result false and a message. The
 * history rule calls ComputeHash with each stored entry's own salt and version, so the candidate
 * can be compared with stored hashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Telsarel.Fortress.Libraries.Entities.Security;
using Telsarel.Fortress.Libraries.Entities.Security.Enumerations;
using Telsarel.Libraries.Encryption;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Types;
using Version = System.Version;


namespace Telsarel.Fortress.Libraries.Common
{
    public class Passwords
    {
        /// <summary>
        /// One logger for the class, named after the declaring type through reflection and shared
        /// by both static methods.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
       

        #region ComputeHash

        /// <summary>
        /// ValidatePassword compares this output directly with PasswordHistory.Password, so
        /// changing the scheme for an existing version would stop stored hashes from matching.
        /// </summary>
        public static string ComputeHash(SaltAlgorithmVersion saltVersion, char[] password, char[] salt)
        {
            string result = null;

            switch (saltVersion)
            {
                case SaltAlgorithmVersion.Original:
                    SHA512Managed managed = new SHA512Managed();
                    string s = new string(salt);
                    string p = new string(password);
                    // The salt comes before the password in the hashed text: salt "ab" and
                    // password "xy" hash the UTF-8 bytes of "abxy".
                    result = Convert.ToBase64String(managed.ComputeHash(Encoding.UTF8.GetBytes(s + p)));
                    break;
                case SaltAlgorithmVersion.Sha2WithGuid:
                    result = new Sha2Algorithm().HashWithSalt(password, salt);
                    break;
                default:
                    // Any other value, including a number cast to the enum that it does not name,
                    // throws instead of returning null.
                    throw new InvalidOperationException(String.Format("An unrecognized salt version was provided. {0}", saltVersion));

            }

            return result;
        }

        #endregion  ComputeHash

        #region ValidatePassword

        /// <summary>
        /// Result is true only when every enabled rule passes. Otherwise it stays false and Message
        /// names the first rule broken. Bad arguments, such as an empty username or a missing salt
        /// version, throw instead.
        /// </summary>
        public static ResultWithMessage<bool> ValidatePassword(PasswordSettings passwordSettings, List<PasswordHistory> passwordHistory, User user, char[] password)
        {
            Logger.Info("Begin");
            // Only the settings, the history and the user are logged, never the password
            // characters.
            Logger.Debug("Parameters: passwordSettings={0}, passwordHistory={1}, user={2}", passwordSettings, passwordHistory, user);

            var result = new ResultWithMessage<bool>() { Result = false };

            try
            {
                // Length counts chars, so a character outside the Basic Multilingual Plane counts
                // as two.
                if (password.Length < passwordSettings.MinimumNumberOfCharacters)
                {
                    result.Message = string.Format("The password must be at least {0} characters long.", passwordSettings.MinimumNumberOfCharacters);
                    return result;
                }

                if (passwordSettings.ContainsLetters)
                {
                    var containsLetters = false;
                    foreach (var chr in password)
                    {
                        // Only ASCII letters count, so an accented letter such as 'é' does not
                        // satisfy this rule.
                        if (Regex.IsMatch(chr.ToString(), @"[a-zA-Z]"))
                        {
                            containsLetters = true;
                            break;
                        }
                    }

                    if (!containsLetters)
                    {
                        result.Message = "The password must contain at least one letter.";
                        return result;
                    }
                }

                if (passwordSettings.ContainsNumbers)
                {
                    var containsNumbers = false;
                    foreach (var chr in password)
                    {
                        if (Regex.IsMatch(chr.ToString(), @"[0-9]"))
                        {
                            containsNumbers = true;
                            break;
                        }
                    }

                    if (!containsNumbers)
                    {
                        result.Message = "The password must contain at least one number.";
                        return result;
                    }
                }

                if (passwordSettings.ContainsUppercaseLetters)
                {
                    var containsUpperCaseLetters = false;
                    foreach (var chr in password)
                    {
                        if (Regex.IsMatch(chr.ToString(), @"[A-Z]"))
                        {
                            containsUpperCaseLetters = true;
                            break;
                        }
                    }

                    if (!containsUpperCaseLetters)
                    {
                        result.Message = "The password must contain at least one uppercase letter.";
                        return result;
                    }
                }

                if (passwordSettings.ContainsLowercaseLetters)
                {
                    var containsLowercaseLetters = false;
                    foreach (var chr in password)
                    {
                        if (Regex.IsMatch(chr.ToString(), @"[a-z]"))
                        {
                            containsLowercaseLetters = true;
                            break;
                        }
                    }

                    if (!containsLowercaseLetters)
                    {
                        result.Message = "The password must contain at least one lowercase letter.";
                        return result;
                    }
                }


                if (passwordSettings.ContainsSpecialCharacters)
                {
                    var containsSpecialCharacters = false;
                    foreach (var chr in password)
                    {
                        // Applied to a single character, this matches any char that is not an
                        // ASCII letter or digit, so a space or 'é' counts as special.
                        if (Regex.IsMatch(chr.ToString(), @"^(?!.*[a-zA-Z0-9]).*$"))
                        {
                            containsSpecialCharacters = true;
                            break;
                        }
                    }

                    if (!containsSpecialCharacters)
                    {
                        result.Message = "The password must contain at least one special character.";
                        return result;
                    }
                }

                if (passwordSettings.DoesNotContainUsername)
                {
                    var username = user.Username.ToCharArray();

                    if (username.Length == 0)
                        throw new ArgumentException("The username must be at least 1 character long.");

                    // Case-insensitive substring search. At each position where the username's
                    // first character matches, the inner loop compares the following characters
                    // and rejects once the last one matches. For example, username "Bob" and
                    // password "xBOBy1" fail here. The inner loop stops at the end of the
                    // password, so a username cut off by that end is not a match.
                    for (int i = 0; i < password.Length; i++)
                    {
                        if (Char.ToLower(password[i]) == Char.ToLower(username[0]))
                        {
                            for (int j = 1; j < username.Length && i + j < password.Length; j++)
                            {
                                if (Char.ToLower(password[i + j]) != Char.ToLower(username[j])) break;

                                if (j == username.Length - 1)
                                {
                                    result.Message = "The password cannot contain the username.";
                                    return result;
                                }
                            }
                        }
                    }
                }

                if (passwordSettings.EnforcePasswordHistoryForLastPasswords > 0)
                {
                    // The check is made on the user, but each history entry below is hashed with
                    // its own SaltAlgorithmVersion and salt.
                    if (!user.SaltAlgorithmVersion.HasValue)
                        throw new InvalidOperationException("A salt version must be provided.");

                    // Newest first, so Take keeps the most recent entries: with a limit of 3 and
                    // five history rows, only the three latest are compared.
                    var queryFindMatchingPasswords = from ph in passwordHistory
                                                        orderby ph.ChangeDateTime descending
                                                        select ph;

                    bool reused = false;
                    foreach (var passHist in queryFindMatchingPasswords.Take(passwordSettings.EnforcePasswordHistoryForLastPasswords))
                    {
                        var hash = ComputeHash(passHist.SaltAlgorithmVersion, password, passHist.Salt.ToCharArray());
                        if (hash == passHist.Password)
                        {
                            reused = true;
                            break;
                        }
                    }

                    if (reused)
                    {
                        result.Message = "The password has been used in the past. This is not allowed.";
                        return result;
                    }
                }

                result.Result = true;
                return result;
            }
            catch (Exception exception)
            {
                // Errors are logged at Info level and rethrown with throw, so callers see the
                // original exception and stack.
                Logger.Info("Error validating the password.", exception);
                throw;
            }
            finally
            {
                // The finally block also runs on every early return, so each call logs its result
                // and "End".
                Logger.Debug("Result={0}", result);
                Logger.Info("End");
            }
        }

        #endregion  ValidatePassword
    }
}
