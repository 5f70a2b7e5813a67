/*
 * Builds the chat conversation view model for a jabber id. It opens a peer-to-peer chat session
 * that is shown to the user, wraps the session in a session field view model, and wraps that in
 * the conversation's content view model.
 */
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Chat;
using CYTEREN.Domain.Utils;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.ViewModels.Widgets.Chat.Controls;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;

namespace CYTEREN.UI.Factories;

public class ChatConversationFactory : IChatConversationFactory
{
    private readonly IChatService? _chatService;

    public ChatConversationFactory(IChatService? chatService = null)
    {
        _chatService = chatService;
    }

    /// <summary>
    /// When no service was injected, ValidateUtils.EnsureService is called again on every access.
    /// </summary>
    private IChatService ChatService => _chatService ?? ValidateUtils.EnsureService<IChatService>(null);

    public async Task<ChatConversationViewModel> CreateAsync(string jabberId)
    {
        var chatSession = await ChatService.OpenPeer2PeerChatSessionAsync(jabberId, showChatSession: true);
        var chatSessionFieldViewModel = await ChatSessionFieldViewModel.CreateAsync(chatSession);
        return new ChatConversationViewModel(new ChatSessionContentViewModel(chatSessionFieldViewModel));
    }
}
