/*
 * Shows why an installation failed by building one text block from the message, the exception
 * details if there are any, and where the installer log is. It then puts that text on the page.
 * Close shuts the application down, and a link opens its address outside the page.
 */
using System.Text;
using System.Windows;
using System.Windows.Navigation;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for InstallationErrorPage.xaml
    /// </summary>
    public partial class InstallationErrorPage : BasePage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">The failure message.</param>
        /// <param name="exception">The exception that led to the failure.</param>
        public InstallationErrorPage(string message, System.Exception exception)
        {
            var bldr = new StringBuilder();
            bldr.AppendLine(message);

            // With no exception, the details section is skipped, so the text is only the message
            // and the log location.
            if (exception != null)
            {
                bldr.AppendLine("\r\n=====");
                bldr.AppendLine("Exception details");
                bldr.AppendLine("=====");
                bldr.AppendLine(exception.ToString());
            }

            bldr.AppendLine("\r\n=====");
            bldr.AppendLine($"Installer logs are located in {System.Environment.CurrentDirectory}, at: {App.LogFilePath}.");

            // Must run before ErrorMessage is used, because it creates the named elements.
            InitializeComponent();

            ErrorMessage.Text = bldr.ToString();
        }

        /// <summary>
        /// Close button click event event handler.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hosting navigator from also following the link.
            e.Handled = true;
        }
    }
}
