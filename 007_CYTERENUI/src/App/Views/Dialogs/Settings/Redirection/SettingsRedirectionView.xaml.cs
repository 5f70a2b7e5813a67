using System.Reactive.Disposables;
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

    private void OnActivated(CompositeDisposable disposable)
    {
        this.OneWayBind(ViewModel, viewModel => viewModel.Title, view => view.TextBlockTitle.Text)
            .DisposeWith(disposable);
        this.OneWayBind(ViewModel, viewModel => viewModel.SettingSections, view => view.ItemsControlContent.ItemsSource)
            .DisposeWith(disposable);
        this.BindCommand(ViewModel, viewModel => viewModel.SaveCommand, view => view.ButtonSave)
            .DisposeWith(disposable);
        this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
            .DisposeWith(disposable);
    }
}
