/*
 * Code-behind for the redirect consult action view; it only loads the XAML layout and adds no
 * code-side bindings or activation logic.
 */
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Redirect;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
/// Interaction logic for RedirectConsultActionView.xaml
/// </summary>
public partial class RedirectConsultActionView : ReactiveUI.ReactiveUserControl<RedirectConsultActionViewModel>
{
    public RedirectConsultActionView()
    {
        InitializeComponent();
    }
}
