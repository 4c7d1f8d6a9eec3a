using System.Windows;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for InstallationSuccessPage.xaml
    /// </summary>
    public partial class InstallationSuccessPage : BasePage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InstallationSuccessPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Close button click event event handler.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole installer process, not just this page. No further wizard step follows
            // success.
            Application.Current.Shutdown();
        }
    }
}
