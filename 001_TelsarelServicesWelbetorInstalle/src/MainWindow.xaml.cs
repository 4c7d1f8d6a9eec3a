using System.Windows.Navigation;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: hosts the wizard pages, which move on with
    /// NavigationService, starting at the verification ID.
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Navigate(new VerificationIdPage());
        }
    }
}
