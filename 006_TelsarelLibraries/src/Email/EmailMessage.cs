/*
 * Builds a fixed-layout HTML email from the object's text properties and sends it through an SMTP
 * server, along with any recipients and attachments. Header, Content and Footer each return a
 * fragment of one HTML document: Header opens the html, body and outer table, Content adds table
 * rows, and Footer adds the last row and closes every open tag. BuildBody joins the three
 * fragments in that order. SendEmail configures an SmtpClient from its arguments, copies Addresses
 * and MailAttachments into a MailMessage, and sends either the caller's body or the BuildBody
 * result. Addresses must be assigned before sending, while MailAttachments starts as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Mail;
using Telsarel.Libraries.Logging;

namespace Telsarel.Libraries.Email
{
    /// <summary>
    /// Set up an Email Message and send it via an SMTP server
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// One logger is shared by all instances and keyed by the declaring type found through
        /// reflection, so every entry from this class carries the same type name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Title of email
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Sub-title of email
        /// </summary>
        public string SubTitle { get; set; }
        /// <summary>
        /// Body of email
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// Note for email - Placed at the bottom of email content 
        /// </summary>
        public string Note { get; set; }
        /// <summary>
        /// Email subject
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Image link - Not implemented at this time
        /// </summary>
        public string ImageLink { get; set; }
        /// <summary>
        /// Email addresses to receive email
        /// </summary>
        public string[] Addresses;
        /// <summary>
        /// Attachments to add to the email
        /// </summary>
        public List<Attachment> MailAttachments = new List<Attachment>();

        #region Internal Methods

        /// <summary>
        /// Build email message header. Included required email header, title, html and body tags
        /// </summary>
        /// <returns>Returns a completed body content with title, head and body tags</returns>
        internal string Header()
        {
            // Subject, not Title, fills the HTML title element; concatenating a null Subject
            // yields an empty title.
            var mail = new StringBuilder();
            mail.AppendLine(@"<html style=""margin: 0; padding: 0;"">");
            mail.AppendLine(@"<head>");
            mail.AppendLine(@" <title>" + Subject + "</title>");
            mail.AppendLine(@"</head>");
            mail.AppendLine(@"<body style=""margin: 0; padding: 0;"">");
            // The outer full-width table is left open here on purpose: every row from Content and
            // Footer becomes its child, and Footer writes the closing tag.
            mail.AppendLine(@" <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""100%"">");
            return mail.ToString();
        }

        /// <summary>
        /// Build email message footer. Included social media links and copyright info
        /// </summary>
        /// <returns>Returns a completed email message footer</returns>
        internal string Footer()
        {

            // Each footer row wraps a fixed 540-pixel inner table in a centred div, the same
            // layout Content uses, so the footer column lines up with the content column above it.
            var mail = new StringBuilder();
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#323232"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""center"" style=""color: #888888; padding-top: 28px; font-family: Arial, sans-serif; font-size: 10pt;"">");
            // The year is read from the local clock each time the footer is built, so a message
            // built near midnight on the last day of a year can show either year.
            mail.AppendLine(@"        Copyright &copy; " + DateTime.Now.ToString("yyyy") + @" Telsarel Corporation. All rights reserved.");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""center"" style=""padding: 24px 0px 24px 0px;"">");
            mail.AppendLine(@"        <table width=""55%"">");
            mail.AppendLine(@"         <tr>");
            mail.AppendLine(@"          <td width=""20%"" align=""center"">");
            mail.AppendLine(@"           <a href=""http://www.facebook.com/Shift4Corp""><img src=""http://www.telsarel.example/images/email/facebook-icon.gif""></a>");
            mail.AppendLine(@"          </td>");
            mail.AppendLine(@"          <td width=""20%"" align=""center"">");
            mail.AppendLine(@"           <a href=""http://twitter.com/shift4corp""><img src=""http://www.telsarel.example/images/email/twitter-icon.gif""></a>");
            mail.AppendLine(@"          </td>");
            mail.AppendLine(@"          <td width=""20%"" align=""center"">");
            mail.AppendLine(@"           <a href=""http://www.linkedin.com/companies/telsarel-corporation""><img src=""http://www.telsarel.example/images/email/linkedin-icon.gif""></a>");
            mail.AppendLine(@"          </td>");
            mail.AppendLine(@"          <td width=""20%"" align=""center"">");
            mail.AppendLine(@"           <a href=""http://www.telsarel.example/forms/subscribe.cfm""><img src=""http://www.telsarel.example/images/email/4sight-icon.gif""></a>");
            mail.AppendLine(@"          </td>");
            mail.AppendLine(@"          <td width=""20%"" align=""center"">");
            mail.AppendLine(@"           <a href=""http://www.telsarel.example/blog""><img src=""http://www.telsarel.example/images/email/blog-icon.gif""></a>");
            mail.AppendLine(@"          </td>");
            mail.AppendLine(@"         </tr>");
            mail.AppendLine(@"        </table>");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            // Closes the outer table, body and html opened by Header, so this fragment is only
            // well-formed when placed after Header and Content.
            mail.AppendLine(@" </table>");
            mail.AppendLine(@"</body>");
            mail.AppendLine(@"</html>");
            return mail.ToString();
        }

        /// <summary>
        /// Build email message content. Includes Telsarel logo, title, subtitle, body and note message
        /// </summary>  
        /// <returns>Returns formatted email content</returns>
        internal string Content()
        {
            //Content header
            var mail = new StringBuilder();
            // The first and last rows of Content hold only a non-breaking space, giving grey
            // spacing above the logo band and below the note box.
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""center"">");
            mail.AppendLine(@"        &nbsp;");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            // The logo sits in its own row on a coloured band, drawn at a fixed 144 by 42 pixels.
            mail.AppendLine(@"       <td align=""left"" style=""padding: 12px 16px;"" bgcolor=""#6f2a8e"">");
            mail.AppendLine(@"        <a href=""http://www.telsarel.example""><img src=""http://www.telsarel.example/images/email/telsarel-logo.png"" width=""144"" height=""42"" border=""0"" style=""display: block;""></a>");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");

            //Content title/subtitle
            mail.AppendLine(@"  <tr>");
            // Title and subtitle share one inner table as two stacked rows on a light grey
            // background.
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""left"" bgcolor=""#f7f7f7"" style=""padding: 20px 20px 20px 20px; font-size: 28px; font-family: Arial, sans-serif; color: #606060; text-decoration: none; letter-spacing: -1px;"">");
            // Title, SubTitle, Body and Note are inserted as-is without encoding, so any HTML
            // markup in them renders as markup; a null value leaves an empty cell.
            mail.AppendLine(@"        " + Title);
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""left"" bgcolor=""#f7f7f7"" style=""padding: 16px 20px; font-size: 15px; font-family: Arial, sans-serif; color: #666666; text-decoration: none;"">");
            mail.AppendLine(@"        " + SubTitle);
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""left"" bgcolor=""#ffffff"" style=""padding: 28px 16px 0px 16px; font-size: 16px; line-height: 22px; font-family: Helvetica, Arial, sans-serif; color: #333333;"">");
            mail.AppendLine(@"        " + Body);
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""left"" bgcolor=""#ffffff"" style=""padding: 20px 20px 20px 20px; font-family: Arial, sans-serif; color: #606060; text-decoration: none;"">");
            mail.AppendLine(@"        <div>");
            mail.AppendLine(@"         <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""100%"">");
            mail.AppendLine(@"          <tr>");
            // The note box is emitted even when Note is null or empty, leaving an empty styled box
            // at the end of the content.
            mail.AppendLine(@"           <td align=""left"" style=""background-color: #f2dede; border: 1px solid #eed3d7; border-radius: 4px; padding: 8px; font-size: 14px; line-height: 18px; font-family: Helvetica, Arial, sans-serif; color: #b94a48;"">");
            mail.AppendLine(@"            " + Note);
            mail.AppendLine(@"           </td>");
            mail.AppendLine(@"          </tr>");
            mail.AppendLine(@"         </table>");
            mail.AppendLine(@"        </div>");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            mail.AppendLine(@"  <tr>");
            mail.AppendLine(@"   <td bgcolor=""#dddddd"">");
            mail.AppendLine(@"    <div align=""center"">");
            mail.AppendLine(@"     <table border=""0"" cellpadding=""0"" cellspacing=""0"" width=""540"">");
            mail.AppendLine(@"      <tr>");
            mail.AppendLine(@"       <td align=""center"">");
            mail.AppendLine(@"        &nbsp;");
            mail.AppendLine(@"       </td>");
            mail.AppendLine(@"      </tr>");
            mail.AppendLine(@"     </table>");
            mail.AppendLine(@"    </div>");
            mail.AppendLine(@"   </td>");
            mail.AppendLine(@"  </tr>");
            return mail.ToString();
        }

        /// <summary>
        /// Builds the email body from the email header, content and footer
        /// </summary>
        /// <returns>Email body</returns>
        internal string BuildBody()
        {
            // Order matters here: Header opens the tags that Footer closes, with Content's rows in
            // between.
            return Header() + Content() + Footer();
        }

        #endregion

        /// <summary>
        /// Sends an email with a specified SMTP server
        /// </summary>
        /// <param name="mailServer">SMTP server</param>
        /// <param name="username">Sender email username</param>
        /// <param name="password">Sender email password</param>
        /// <param name="fromAddress">Address email is coming from</param>
        /// <param name="body">Body of email message</param>
        /// <param name="smtpEnableSsl">Flag indicating if SSL is enabled for email sending</param>
        /// <param name="smtpPort">Port email will be sent to</param>
        public void SendEmail(string mailServer, string username, string password, string fromAddress, string body = "", bool smtpEnableSsl = true, int? smtpPort = null)
        {
            // The password argument is left out of this entry, while the server, username, sender
            // and SSL flag are logged.
            Logger.Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Begin, Args: {nameof(mailServer)}={mailServer}, {nameof(username)}={username}, {nameof(fromAddress)}={fromAddress}, {nameof(smtpEnableSsl)}={smtpEnableSsl}");
            // The finally block logs End on every exit, including the early return when there are
            // no recipients and any exception from address parsing or sending.
            try
            {
                var mail = new MailMessage();
                // EnableSsl comes from a parameter that defaults to true, so a server without TLS
                // support needs smtpEnableSsl passed as false.
                var client = new SmtpClient(mailServer)
                             {
                                 EnableSsl = smtpEnableSsl
                             };

                // Credentials are set only when both username and password are non-blank; for
                // example, username "a" with password " " counts as a blank password, so
                // authentication is skipped with a warning.
                if (string.IsNullOrWhiteSpace(username) && string.IsNullOrWhiteSpace(password))
                {
                    Logger.Info("No auth credentials provided for SMTP server. Skipping authentication.");
                }
                else if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
                {
                    Logger.Info("Setting authentication credentials to SMTP server");
                    // The NetworkCredential gives the SmtpClient the username and password to
                    // authenticate with the server.
                    client.Credentials = new System.Net.NetworkCredential(username, password);
                }
                else if (string.IsNullOrWhiteSpace(password))
                {
                    // Reached only when the username is non-blank and the password blank; a
                    // non-blank password with a blank username matches no branch, so no
                    // credentials are set and nothing is logged.
                    Logger.Warn("An smtp username was set, but no password was provided... Skipping authentication.");
                }

                // A null port keeps the SmtpClient's default port.
                if (smtpPort != null)
                    client.Port = smtpPort.Value;

                // MailAddress throws on a null or malformed fromAddress before any recipient is
                // added.
                mail.From = new MailAddress(fromAddress);

                // Addresses has no default value, so a null array throws here. Each entry goes
                // through MailAddressCollection.Add, which accepts comma-separated lists and
                // throws on a malformed address.
                foreach (var address in Addresses)
                {
                    mail.To.Add(address);
                }

                // An empty Addresses array ends the call here, without sending and without an
                // error; the finally block still logs End.
                if (mail.To.Count <= 0)
                    return;

                mail.Subject = Subject;
                // The body is always marked as HTML, so a caller-supplied plain-text body is
                // interpreted as HTML too.
                mail.IsBodyHtml = true;
                // A null or empty body argument selects the built template. Any other value
                // replaces the whole template, and Title, SubTitle, Body and Note are then not
                // used.
                mail.Body = string.IsNullOrEmpty(body) ? BuildBody() : body;

                // The Attachment objects in MailAttachments are added to this message by
                // reference, without copying.
                foreach (var attachment in MailAttachments)
                {
                    mail.Attachments.Add(attachment);
                }

                // Send blocks until the server accepts or rejects the message; SMTP and network
                // failures propagate as exceptions to the caller.
                client.Send(mail);
            }
            finally
            {
                Logger.Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: End");
            }
        }
    }
}
