namespace Telsarel.Fortress.Libraries.Entities.Security
{
    /// <summary>
    /// This class represents the parameters necessary to resend a welcome email.
    /// </summary>
    public class WelcomeEmailRequest {
        /// <summary>
        /// Gets or sets Username of the welcome email recipient.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets ParentBusinessEntityId of the welcome email recipient.
        /// </summary>
        public int ParentBusinessEntityId { get; set; }
    }
}
