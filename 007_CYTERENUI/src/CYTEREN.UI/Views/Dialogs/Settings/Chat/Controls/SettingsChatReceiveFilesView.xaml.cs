/*
 * Links the received-files settings control to its view model while active: a button runs the
 * directory-change command and a text box mirrors the folder path both ways.
 */
using System.Reactive.Disposables;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Chat.Controls;
using ReactiveUI;

namespace CYTEREN.UI.Views.Dialogs.Settings.Chat.Controls;

public partial class SettingsChatReceiveFilesView
{
    public SettingsChatReceiveFilesView()
    {
        InitializeComponent();

        // MVVM
        this.WhenActivated(disposable =>
        {
            // Each binding is tied to the activation scope, so it is dropped on deactivation and
            // set up again when the view is next activated.
            this.BindCommand(ViewModel,
                    viewModel => viewModel.CommandChangeReceiveFilesDirectory,
                    view => view.ButtonChangeReceiveFilesDirectory)
                .DisposeWith(disposable);

            this.Bind(ViewModel,
                    viewModel => viewModel.ReceivedFilesFolder,
                    view => view.TextBoxReceivedFilesFolder.Text)
                .DisposeWith(disposable);
        });
    }
}
