using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection;

/// <summary>
/// Interaction logic for SettingsRedirectionView.xaml
/// </summary>
public partial class SettingsRedirectionView
{
    public SettingsRedirectionView()
    {
        InitializeComponent();
        this.WhenActivated(OnActivated);
    }
}
