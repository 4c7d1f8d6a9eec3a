using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Telsarel.Libraries.Logging;
using Telsarel.Libraries.Utilities;

namespace Telsarel.Libraries.Email
{
    public static class TemplateManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string _beginningDelimiter = DEFAULT_BEGINNING_DELIMITER;
        private static string _endingDelimiter = DEFAULT_ENDING_DELIMITER;
        private const string DEFAULT_BEGINNING_DELIMITER = "%5B%5B";
        private const string DEFAULT_ENDING_DELIMITER = "%5D%5D";

        /// <summary>
        /// Apply the template and build the email to be chucked down the pipe!
        /// </summary>
        /// <param name="overrideDelimiter">The expression to use to find replace values within the template.</param>
        public static string ApplyTemplateAndBuildEmail(string template,
            Dictionary<string, dynamic> replacementDictionary, Tuple<string, string> overrideDelimiter = null)
        {
            Logger.Info("Begin");

            if (string.IsNullOrEmpty(template))
                throw new ArgumentException("Template is missing or invalid.  Cannot Apply Template.");

            if (replacementDictionary == null || replacementDictionary.Count == 0)
                throw new ArgumentException("Replacement Dictionary is missing or invalid.Cannot apply template.");

            string output = template;

            try
            {
                //Ensure we could actually map the results
                dynamic results = JsonConvert.DeserializeObject<ExpandoObject>(template);

                //**NOTE**:Subject and Body could have template keys so need to apply that template first.
                string replacedEmailBody = ApplyTemplate(results.EmailBody, replacementDictionary, overrideDelimiter);
                string replacedEmailSubject = ApplyTemplate(results.Subject, replacementDictionary, overrideDelimiter);

                results.EmailBody = replacedEmailBody;
                results.Subject = replacedEmailSubject;

                //Serialize results and then we apply the HTML builder so we can build the HTML style tag.  
                //This is necessary since we build the email json without all the extra stuff to build the HTML style tags.
                output = JsonConvert.SerializeObject(results);
                output = output.BuildEmail();
            }
            catch (Exception ex)
            {
                Logger.Info("Unable to replace the values to the current template. Will return an empty string.", ex);
                return string.Empty;
            }
            finally
            {
                Logger.Info("End");
            }

            return output;
        }

        /// <summary>
        /// Apply the template by replacing the delimited keys with their values.
        /// </summary>
        /// <param name="overrideDelimiter">The couple of beginning and ending expressions to use to find replace the template.</param>
        public static string ApplyTemplate(string template, Dictionary<string, dynamic> replacementDictionary, Tuple<string, string> overrideDelimiter = null)
        {
            Logger.Info("Begin");

            if (string.IsNullOrEmpty(template))
                throw new ArgumentException("Template is missing or invalid.  Cannot Apply Template.");

            if (replacementDictionary == null || replacementDictionary.Count == 0)
                throw new ArgumentException("Replacement Dictionary is missing or invalid.Cannot apply template.");

            string output = template;

            Logger.Info("Template: {0}", template);

            try
            {
                if (overrideDelimiter != null)
                {
                    _beginningDelimiter = overrideDelimiter.Item1;
                    _endingDelimiter = overrideDelimiter.Item2;
                }
                else
                {
                    _beginningDelimiter = DEFAULT_BEGINNING_DELIMITER;
                    _endingDelimiter = DEFAULT_ENDING_DELIMITER;
                }

                var allowedReplacementDictionary = replacementDictionary;

                //Replace % UPPER values first
                output = output.AdvancedFindReplace(_beginningDelimiter.ToUpper(),
                    _endingDelimiter.ToUpper(), x => $"{(allowedReplacementDictionary.ContainsKey(x) ? allowedReplacementDictionary[x] : x)}");

                //Replace % lower values next
                output = output.AdvancedFindReplace(_beginningDelimiter.ToLower(),
                    _endingDelimiter.ToLower(), x => $"{(allowedReplacementDictionary.ContainsKey(x) ? allowedReplacementDictionary[x] : x)}");

                Logger.Info("Template: {0}", output);
            }
            catch (Exception ex)
            {
                Logger.Info("Unable to replace the values to the current template. Will return an empty string.", ex);
                return string.Empty;
            }
            finally
            {
                Logger.Info("End");
            }

            return output;
        }

        /// <summary>
        /// Validate the template key format
        /// </summary>
        public static bool ValidateTemplateKeyFormat(string templateKey)
        {
            Logger.Info("Begin");

            if (string.IsNullOrEmpty(templateKey))
                throw new ArgumentException("Template key was not provided for validation.");

            var exp = new Regex($@"\A{_beginningDelimiter}[a-zA-Z0-9_]+{_endingDelimiter}\Z");

            Logger.Info("End");

            return exp.IsMatch(templateKey);
        }

        /// <summary>
        /// Build the email to be chucked into the pipe!
        /// </summary>
        private static string BuildEmail(this string template)
        {
            StringBuilder emailBuilder;

            try
            {
                if (string.IsNullOrEmpty(template))
                    throw new ArgumentException("template is missing. Failed to build email.");

                Logger.Info("Begin");

                //Ensure we could actually map the results
                dynamic results = JsonConvert.DeserializeObject<ExpandoObject>(template);

                emailBuilder = new StringBuilder();
                string subject = HttpUtility.UrlDecode(results.Subject);
                string emailBody = HttpUtility.UrlDecode(results.EmailBody);

                emailBuilder.Append("<html style=\"margin: 0; padding: 0;\">");
                emailBuilder.Append("<head>");
                emailBuilder.Append(" <title>" + subject + "</title>");
                emailBuilder.Append("</head>");
                emailBuilder.Append("<body style=\"margin: 0; padding: 0;\">");
                emailBuilder.Append(emailBody);
                emailBuilder.Append("</body></html>");
            }
            catch (Exception ex)
            {
                Logger.Info("Failed to build email.", ex);

                throw;
            }
            finally
            {
                Logger.Info("End");
            }

            return emailBuilder.ToString();
        }
    }
}
