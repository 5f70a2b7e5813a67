/*
 * Code-behind for the redirect action view; it only loads the XAML layout and adds no code-side
 * bindings or activation logic.
 */
using CYTEREN.UI.ViewModels.Dialogs.FloatingCallManager.Actions.Redirect;

namespace CYTEREN.UI.Views.Dialogs.FloatingCallManager.Actions;

/// <summary>
/// Interaction logic for RedirectActionView.xaml
/// </summary>
public partial class RedirectActionView : ReactiveUI.ReactiveUserControl<RedirectActionViewModel>
{
    public RedirectActionView()
    {
        InitializeComponent();
    }
}
