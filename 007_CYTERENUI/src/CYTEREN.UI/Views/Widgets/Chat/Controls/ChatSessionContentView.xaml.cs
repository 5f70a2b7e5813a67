/*
 * Connects the chat session view to its view model each time the control is activated, and drops
 * every subscription when it is deactivated. Scrolling the message list updates which messages
 * count as seen, and reaching the top loads older ones. The extras button opens its context menu,
 * and button and menu commands are bound. Ctrl+V in the message box checks the clipboard for a
 * copied file path or image and passes it to the preview command. Switching chat sessions scrolls
 * the list to the bottom.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ReactiveUI;
using CYTEREN.Localization;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.Views.Widgets.Chat.Controls;

/// <summary>
/// Interaction logic for ChatSessionContentView.xaml
/// </summary>
public partial class ChatSessionContentView : ReactiveUserControl<ChatSessionContentViewModel>, IEnableLogger
{
    /// <summary>
    /// ChatSessionContentView
    /// </summary>
    public ChatSessionContentView()
    {
        this.InitializeComponent();
        
        this.WhenActivated(disposable =>
        {
            // The list's ScrollViewer is looked up once per activation and shared by both scroll
            // subscriptions and the scroll-to-bottom below.
            ScrollViewer? scrollViewerChatMessages = ItemsControlChatMessages.GetVisualDescendent<ScrollViewer>();

            scrollViewerChatMessages.Events().ScrollChanged
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandUpdateSeenMessages)
                .DisposeWith(disposable);

            // Load older messages when scrolled up to the first one
            scrollViewerChatMessages.Events().ScrollChanged
                .Where(e => e.VerticalChange < 0 && e.VerticalOffset == 0)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel, x => x.CommandLoadChatMessages)
                .DisposeWith(disposable);
            
            // Open extras menu
            ButtonExtras.Events().Click
                .Subscribe(e =>
                {
                    // With no context menu attached, the click does nothing.
                    if (ButtonExtras.ContextMenu == null)
                        return;

                    ButtonExtras.ContextMenu.IsOpen = true;
                    // Marking the click handled keeps it from routing further once the menu is
                    // open.
                    e.Handled = true;
                })
                .DisposeWith(disposable);
            
            // Every key press is mapped, so non-paste keys send null to the preview command.
            this.TextBoxSendMessage.Events().PreviewKeyDown
                .Select(TryGetClipboardFiles)
                .InvokeCommand(ViewModel, x => x.CommandOpenClipboardSendFilePreview)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandOpenSendAttachmentsDialog, view => view.ButtonSendAttachments)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSendMessage, view => view.ButtonSendMessage)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandPlaceCall, view => view.MenuItemPlaceCall)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandSendEmail, view => view.MenuItemSendEmail)
                .DisposeWith(disposable);
            
            this.BindCommand(ViewModel, viewModel => viewModel.CommandHideChatSession, view => view.MenuItemHideChatSession)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel.ChatMessages, view => view.ItemsControlChatMessages.ItemsSource)
                .DisposeWith(disposable);
            
            // The title bar is collapsed while no session is selected.
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel, view => view.BorderChatSessionTitleBar.Visibility, chatSession => chatSession == null ? Visibility.Collapsed : Visibility.Visible)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel.IncomingFileTransfers, view => view.ItemsControlIncomingFileTransfers.ItemsSource)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel.OutgoingFileTransfers, view => view.ItemsControlOutgoingFileTransfers.ItemsSource)
                .DisposeWith(disposable);
            
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel.Subject, view => view.TextBlockSelectedChatSessionName.Text)
                .DisposeWith(disposable);
            
            // No session gives null, and multi-user chats give false. The call, email and hide
            // menu is therefore enabled only for one-to-one chats.
            this.OneWayBind(ViewModel, viewModel => viewModel.ChatSessionFieldViewModel, view => view.ButtonExtras.IsEnabled, chatSession => chatSession == null ? (bool?)null : !chatSession.IsMultiUserChat)
                .DisposeWith(disposable);
            
            // Two-way, so typing updates MessageToSend and clearing it in the view model empties
            // the box.
            this.Bind(ViewModel, viewModel => viewModel.MessageToSend, view => view.TextBoxSendMessage.Text)
                .DisposeWith(disposable);
        
            // WhenAnyValue also emits the current value on subscription, so the view starts
            // scrolled to the newest message.
            this.WhenAnyValue(x => x.ViewModel.ChatSessionFieldViewModel)
                .Subscribe(_ =>
                {
                    scrollViewerChatMessages?.ScrollToBottom();
                })
                .DisposeWith(disposable);
        
            // Setting the DataContext lets plain XAML bindings resolve against the view model.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposable);
            
            this.TextBoxSendMessage.SetFocus(true);
        });
    }

    /// <summary>
    /// Returns a file path string, a BitmapSource, or null. A file drop list takes priority over an
    /// image. The key is marked handled only when something is found, so pasting plain text still
    /// reaches the text box.
    /// </summary>
    private object? TryGetClipboardFiles(KeyEventArgs e)
    {
        // Modifiers must be exactly Control, so Ctrl+Shift+V is ignored.
        if (e.Key != Key.V || Keyboard.Modifiers != ModifierKeys.Control)
            return null;

        try
        {
            if (this.TryGetFile(out string? copiedFile))
            {
                e.Handled = true;
                
                return copiedFile;
            }
            
            if (this.TryGetImage(out BitmapSource? copiedImage))
            {
                e.Handled = true;
                
                return copiedImage;
            }
        }
        catch (Exception ex)
        {
            // Clipboard failures are logged and treated as nothing to paste.
            this.Log().Error(ex);
        }

        return null;
    }

    private bool TryGetFile(out string? copiedFile)
    {
        copiedFile = null;
        
        System.Collections.Specialized.StringCollection fileList = Clipboard.GetFileDropList();
        if (fileList.Count <= 0)
            return false;

        // Only the first entry is used, e.g. copying three files sends just the first path.
        copiedFile = fileList.OfType<string>().First();
        
        return true;
    }

    private bool TryGetImage(out BitmapSource? copiedImage)
    {
        copiedImage = null;
        
        // A null result from the helper means the clipboard holds no usable image.
        BitmapSource? image = ClipboardUtils.GetImage();
        if (image == null)
            return false;

        copiedImage = image;

        return true;
    }
}
