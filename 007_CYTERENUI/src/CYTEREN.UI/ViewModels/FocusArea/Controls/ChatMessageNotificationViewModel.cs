/*
 * Presents a chat-message notification with a title, a chat icon, a timestamp and the message
 * text. The user can reply inline or open the related conversation, and both commands are enabled
 * only while the "instant_messaging" permission is granted. The permission starts from
 * IsPermissionGranted and then follows PermissionChanged events for that permission only. A
 * successful send triggers removal, and the removal override also marks the message as seen.
 * Opening the chat signals close through a one-item replay subject. The permission and removal
 * subscriptions are bundled in _cleanUp for Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Me.Models;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models.Chat;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Notifications;
using CYTEREN.UI.Services.Notifications.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.FocusArea.Controls.Base;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;
using CYTEREN.Localization;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using Splat;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

public partial class ChatMessageNotificationViewModel : NotificationViewModel<ChatMessageNotification>
{
    #region Fields

    private readonly IChatService _chatService;
    private readonly IDialogService _dialogService;
    private readonly IChatConversationFactory _chatConversationFactory;

    private bool _disposed;
    private readonly IDisposable _cleanUp;
    private readonly ReplaySubject<bool> _closeAfterActionExecuted;
    #endregion

    #region Properties

    /// <summary>
    /// Reply text bound to the input box. Together with the permission, it decides whether
    /// CommandSendChatMessage can run.
    /// </summary>
    [Reactive] public string ChatMessageToSend { get; set; }

    /// <summary>
    /// Backed by the ToPropertyEx pipeline built in the constructor.
    /// </summary>
    [ObservableAsProperty] public bool IsInstantMessagingGranted { get; }

    public override IObservable<bool> CloseAfterActionExecuted => _closeAfterActionExecuted?.AsObservable();

    public string Message => Notification.Message;

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandSendChatMessage { get; }

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CommandShowRelatedChat { get; }

    #endregion

    #region Ctor

    public ChatMessageNotificationViewModel(
        ChatMessageNotification chatMessageNotification,
        IChatService? chatService = null,
        IOneHubMeService? oneHubMeService = null,
        INotificationService? notificationService = null,
        IDialogService? dialogService = null,
        IChatConversationFactory? chatConversationFactory = null,
        IScheduler? scheduler = null) : base(chatMessageNotification, notificationService)
    {
        _chatService = chatService ?? Splat.Locator.Current.GetService<IChatService>();
        _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();
        _chatConversationFactory = chatConversationFactory ?? Splat.Locator.Current.GetService<IChatConversationFactory>();
        // Used only to build the permission pipeline, so it is not kept in a field.
        oneHubMeService ??= Splat.Locator.Current.GetService<IOneHubMeService>();

        // Holds the last value, so a view that subscribes after ShowRelatedChat fired still
        // receives true.
        _closeAfterActionExecuted = new ReplaySubject<bool>(1);
        Title = chatMessageNotification.Title;
        ImageUri = ImageManager.GetImageUri("chat.svg", ImageCategory.Chat);
        Timestamp = chatMessageNotification.Timestamp;

        // StartWith places the current grant state first, so the property has a value before any
        // change event arrives. Events for other permissions are filtered out.
        var permissionsChangedSubscribe = oneHubMeService.PermissionChanged
            .Where(x => x.Name == "instant_messaging")
            .Select(x => x.Granted)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .StartWith(oneHubMeService.IsPermissionGranted("instant_messaging"))
            .ToPropertyEx(this, x => x.IsInstantMessagingGranted);

        // Example: text "hi" with the permission granted enables sending. An empty text, or a
        // revoked permission, disables it.
        var canSendChatMessage = this.WhenAnyValue(
            x => x.ChatMessageToSend,
            x => x.IsInstantMessagingGranted,
            (chatMessageToSend, isInstantMessagingGranted) =>
                !string.IsNullOrEmpty(chatMessageToSend) && isInstantMessagingGranted);

        // Opening the chat needs only the permission. Any text typed in the box is ignored.
        var canShowRelatedChat = this.WhenAnyValue(x => x.IsInstantMessagingGranted)
            .Select(isInstantMessagingGranted => isInstantMessagingGranted);

        CommandSendChatMessage = ReactiveCommand.Create(SendChatMessage, canSendChatMessage);
        CommandShowRelatedChat = ReactiveCommand.Create(ShowRelatedChat, canShowRelatedChat);

        // Every successful send runs CommandRemoveNotification, which ends in the
        // RemoveNotification override below.
        var sendChatMessageRemoveNotificationSubscribe = CommandSendChatMessage.InvokeCommand(CommandRemoveNotification);

        _cleanUp = Disposable.Create(() =>
        {
            permissionsChangedSubscribe.Dispose();
            sendChatMessageRemoveNotificationSubscribe.Dispose();
        });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Marks this message as seen using JabberId and Id before the base removal. The returned task
    /// is not awaited, so removal does not wait for it.
    /// </summary>
    public override void RemoveNotification()
    {
        _chatService.SetSessionMessageSeenAsync(Notification.JabberId, Notification.Id);
        base.RemoveNotification();
    }

    private void ShowRelatedChat()
    {
        var jabberId = Notification.JabberId;
        // With no JabberId there is no chat to open: nothing happens and no close signal is sent.
        if (string.IsNullOrEmpty(jabberId)) return;

        // The close signal is sent before the conversation view model is created. The area can
        // therefore close while the dialog is still being prepared.
        _closeAfterActionExecuted.OnNext(true);

        // Once the factory yields the conversation view model, the dialog service shows it with
        // the jabber id and the localized error text about a chat session that could not be
        // opened.
        _chatConversationFactory.CreateAsync(jabberId)
            .Await(chatConversationViewModel => _dialogService.Show(
                chatConversationViewModel, jabberId, LocalizationResource.ErrorChatSessionCouldNotBeOpened));
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                _closeAfterActionExecuted?.Dispose();
                CommandSendChatMessage?.Dispose();
                CommandShowRelatedChat?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion

    #region OnEvents

    /// <summary>
    /// Clears the reply box only on success. On failure the typed text is kept so the user can
    /// retry.
    /// </summary>
    private void WhenSendChatMessageIsSuccessfulExecute(bool isSuccessful)
    {
        if (!isSuccessful) return;

        ChatMessageToSend = string.Empty;
    }

    #endregion
}
