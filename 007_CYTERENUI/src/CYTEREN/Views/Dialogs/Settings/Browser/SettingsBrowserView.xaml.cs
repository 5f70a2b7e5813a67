using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Browser;

namespace CYTEREN.UI.Views.Dialogs.Settings.Browser;

/// <summary>
/// Interaction logic for SettingsBrowserView.xaml
/// </summary>
[ExcludeFromCodeCoverage]
public partial class SettingsBrowserView : ReactiveUserControl<SettingsBrowserViewModel>
{
    public SettingsBrowserView()
    {
        InitializeComponent();

        this.WhenActivated(disposable =>
        {
        });
    }
}
