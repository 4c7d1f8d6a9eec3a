namespace Telsarel.Libraries.Email
{
    /// <summary>
    ///     An enumeration representing an template type for an email.
    /// </summary>
    public enum EmailTemplateType
    {
        /// <summary>
        /// Unknown = 0 is the default for an unset template type; explicit values keep stored
        /// numbers stable.
        /// </summary>
        Unknown = 0,
        WelcomeTemplate = 1,
        InvoiceTemplate = 2,
        ReportsTemplate = 3,
        ForgotPasswordValidUserTemplate = 4,
        ForgotPasswordInvalidUserTemplate = 5,
        ForgotUsernameTemplate = 6
    }
}
