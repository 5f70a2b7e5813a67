using System.Windows;

namespace CYTEREN.UI;

/// <summary>
/// The program's start (WPF application). It loads the settings, creates the <c>Bootstrapper</c>
/// and shows the main view with the login, as soon as those parts are in the build.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Shutdown();
    }
}
