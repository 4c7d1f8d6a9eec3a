namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    /// <summary>
    /// How the installer runs; OnStartup picks it from the command line and the lights-out files.
    /// </summary>
    public enum InstallerMode
    {
        Unknown,
        Standard,
        Help,
        Silent,
        UpgradeAgent
    }
}
