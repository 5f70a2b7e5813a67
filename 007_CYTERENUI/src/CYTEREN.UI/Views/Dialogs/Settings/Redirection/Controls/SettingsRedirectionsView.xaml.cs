// File: SettingsRedirectionsView.xaml.cs

using System.Reactive.Disposables;
using System.Windows;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

namespace CYTEREN.UI.Views.Dialogs.Settings.Redirection.Controls;

/// <summary>
/// SettingsRedirectionsView is a control responsible for managing redirect settings.
/// </summary>
public partial class SettingsRedirectionsView
{
    /// <summary>
    /// Constructor for the SettingsRedirectionsView.
    /// It sets up bindings and initializes the component.
    /// </summary>
    public SettingsRedirectionsView()
    {
        // InitializeComponent must run first; the named XAML elements used by the bindings below
        // are null until then.
        InitializeComponent();

        // Set up bindings when the view model is activated
        this.WhenActivated(disposable =>
        {
            // Bind the redirects to the ItemsControl
            this.OneWayBind(ViewModel, x => x.Redirects, y => y.ItemsControlRedirectSettings.ItemsSource)
                .DisposeWith(disposable);

            // Bind the selected redirect type to the ListBox selection
            this.Bind(ViewModel, x => x.SelectedRedirectType, y => y.ListBoxRedirectSettingType.SelectedValue)
                .DisposeWith(disposable);
        });
    }
}
