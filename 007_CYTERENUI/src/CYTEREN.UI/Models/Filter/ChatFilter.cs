/*
 * Immutable pair of a chat search term and the search mode it applies to.
 */
using CYTEREN.UI.Models.Chat;

namespace CYTEREN.UI.Models.Filter;

public class ChatFilter
{
    public string SearchTerm { get; }

    public ChatSearchMode ChatSearchMode { get; }

    public ChatFilter(string searchTerm, ChatSearchMode chatSearchMode)
    {
        SearchTerm = searchTerm;
        ChatSearchMode = chatSearchMode;
    }
}
