using System.Threading.Tasks;
using CYTEREN.UI.ViewModels.Widgets.Chat.Dialogs;

namespace CYTEREN.UI.Factories.Interfaces;

/// <summary>
/// Creates the chat conversation window's view model for a chat partner or group chat.
/// </summary>
public interface IChatConversationFactory
{
    /// <summary>
    /// Completes once the chat session is open and the view model is built.
    /// </summary>
    Task<ChatConversationViewModel> CreateAsync(string jabberId);
}
