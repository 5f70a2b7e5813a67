/*
 * Wires a send-file preview pane to its view model while the control is active: it shows either an
 * image preview or a file icon depending on ImageUri, opens the image on a left click, and runs
 * the submit and cancel commands from the upload and cancel buttons.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs;

public partial class ChatSendFilePreviewView : ReactiveUserControl<ChatSendFilePreviewViewModel>
{
    public ChatSendFilePreviewView()
    {
        InitializeComponent();

        // Each binding is added to the activation's disposable, so it ends on deactivation and
        // reactivating the control does not leave duplicates.
        this.WhenActivated(disposable =>
        {
            // Each left click is turned into Unit so it can feed CommandOpenImage.
            Image.Events()
                .MouseLeftButtonDown
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandOpenImage)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.SubmitCommand, view => view.ButtonUpload)
                .DisposeWith(disposable);

            this.BindCommand(ViewModel, viewModel => viewModel.CancelCommand, view => view.ButtonCancel)
                .DisposeWith(disposable);

            // This binding and the next are complements, so exactly one of BorderImage and
            // ImageIconFile is visible: the border when ImageUri is set, the icon when it is null.
            this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.BorderImage.Visibility,
                    imageUri => imageUri is not null ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.ImageIconFile.Visibility,
                    imageUri => imageUri is null ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.ImageUri, view => view.Image.ImageUri)
                .DisposeWith(disposable);

            this.OneWayBind(ViewModel, viewModel => viewModel.FileName, view => view.TextBlockFileName.Text)
                .DisposeWith(disposable);            
        });
    }
}
