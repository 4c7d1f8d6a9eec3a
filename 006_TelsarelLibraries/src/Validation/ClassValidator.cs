/*
 * Checks an object against the data-annotation attributes on its properties. On failure it reports
 * one combined message listing each failed rule.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Validation
{
    public class ClassValidator
    {
        #region Members (Properties)
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructor (Public)

        /// <summary>
        /// Attempts the validate the state of an object with validation attributes.
        /// </summary>
        /// <param name="objectToValidate">The <see cref="object"/> whose state must be evaluated.</param>
        public static bool TryValidate(object objectToValidate, out string validationErrorMessage)
        {
            // Null and value-type inputs are not checked at all and count as valid with a null
            // message.
            if (objectToValidate == null || objectToValidate.GetType().IsValueType)
            {
                validationErrorMessage = null;
                return true;
            }

            ValidationContext context = new ValidationContext(objectToValidate, null, null);

            List<ValidationResult> results = new List<ValidationResult>();

            // Passing true for the last argument checks every property attribute, such as the min
            // and max attributes, not only Required ones.
            if (!Validator.TryValidateObject(objectToValidate, context, results, true))
            {
                Logger.Info("Validation failed.");

                StringBuilder valErrorMsgSB = new StringBuilder();
                // For two failures the message reads "Validation failed...", "errors : {", then
                // each error message with a trailing comma on its own line, then "}".
                valErrorMsgSB.AppendLine("Validation failed...");
                valErrorMsgSB.AppendLine("errors : {");
                foreach (ValidationResult res in results)
                {
                    if (res != null)
                    {
                        valErrorMsgSB.AppendLine(res.ErrorMessage + ",");
                    }
                }
                valErrorMsgSB.AppendLine("}");
                validationErrorMessage = valErrorMsgSB.ToString();

                Logger.Info(string.Format("Validation errors: \n\n{0}", validationErrorMessage));

                return false;
            }
            else
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Validation passed.");
                }
                validationErrorMessage = null;
                return true;
            }
        }

        #endregion
    }
}
