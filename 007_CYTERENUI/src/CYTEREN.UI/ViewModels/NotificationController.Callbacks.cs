/*
 * Reacts to toast activations and to sign-in changes. A call toast answers or declines the call, a
 * chat toast opens the chat or sends an inline reply, and a transcription toast opens a popup.
 * Missing or empty toast arguments end a handler early. Only the call handler then falls back to
 * bringing the main window forward.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Toolkit.Uwp.Notifications;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Services.Toasts;
using CYTEREN.UI.Services.Toasts.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs;
using CYTEREN.Utils;

namespace CYTEREN.UI.ViewModels;

public partial class NotificationController
{
    /// <summary>
    /// Key under which the reply text is read from the toast's user input, so it has to match the
    /// input id used on the chat toast.
    /// </summary>
    private const string ChatMessageInputId = "tbMessage";

    private void Logout(bool isManualLogout, bool clearCredentials)
    {
        _authenticationService.LogoutAsync(isManualLogout, clearCredentials).Await();
    }

    private void UpdateImProviderConnectionState(bool isConnected)
    {
        // The domain is the part after the first '@' of the own XMPP user id, so "a@b" gives "b".
        // When disconnected, or when there is no id or no '@', null is passed. The instant
        // messaging permission is reported only while connected.
        var xmppDomain = isConnected ? _chatService.OwnXmppUserId?.Split('@').ElementAtOrDefault(1) : null;
        _imProviderService.UpdateConnectionStateAsync(isConnected,
                                                      isConnected && _oneHubMeService.IsPermissionGranted("instant_messaging"),
                                                      SettingsManager.Settings.LoginId,
                                                      xmppDomain).Await();
    }

    private async Task HandleCallToastNotificationCallback(ToastArguments toastArguments)
    {
        // If the action is missing, or the participant id is missing or empty, the main window is
        // reactivated and no call is touched.
        if (!toastArguments.TryGetValue(nameof(ToastCallAction), out ToastCallAction toastCallAction) ||
            !toastArguments.TryGetValue(ToastService.CallParticipantIdKey, out string? callParticipantId) ||
            string.IsNullOrEmpty(callParticipantId))
        {
            await _windowInteropService.ReactivateMainAsync();
            return;
        }

        // Actions other than Answer and Decline do nothing.
        switch (toastCallAction)
        {
            case ToastCallAction.Answer:
                await _phoneService.AnswerCallAsync(callParticipantId);
                break;
            case ToastCallAction.Decline:
                await _phoneService.HangupCallAsync(callParticipantId);
                break;
        }
    }

    private void HandleChatMessageToastNotificationCallback(ToastArguments toastArguments,
                                                            Windows.Foundation.Collections.ValueSet userInput)
    {
        if (!toastArguments.TryGetValue(ToastService.JabberIdKey, out string? jabberId) || string.IsNullOrEmpty(jabberId))
        {
            return;
        }

        // Without the send key, the activation opens the related chat. With the key, the typed
        // text is sent and no chat is opened.
        if (!toastArguments.Contains(ToastService.SendChatMessageKey))
        {
            ShowRelatedChat(jabberId);
            return;
        }

        // A missing, non-string or blank input sends nothing.
        if (userInput.TryGetValue(ChatMessageInputId, out var messageText) && messageText is string text && !string.IsNullOrWhiteSpace(text))
        {
            SendChatMessageAsync(jabberId, text).Await();
        }
    }

    private async Task SendChatMessageAsync(string jabberId, string messageText)
    {
        // The message goes through the peer-to-peer session that the service returns for the
        // Jabber ID.
        var chatSession = await _chatService.OpenPeer2PeerChatSessionAsync(jabberId);
        await chatSession.SendChatMessageAsync(messageText);
    }

    private void HandleTranscriptionToastNotificationCallback(ToastArguments toastArguments)
    {
        // The session id serves as the popup's data and also as the key passed to the dialog
        // service.
        if (!toastArguments.TryGetValue(ToastService.TranscriptionSessionIdKey, out string? sessionId) || string.IsNullOrEmpty(sessionId))
        {
            return;
        }

        _dialogService.Show(new TranscriptionPopupViewModel(sessionId), sessionId);
    }
}
