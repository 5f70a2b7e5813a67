namespace CYTEREN.UI.Controls;

/// <summary>
/// Delivers the suggestions that a <see cref="CustomSearchTextBox"/> shows for its search term.
/// </summary>
public interface ISuggestionProvider
{
    bool IsSearchTermValid(string searchTerm);
    /// <summary>
    /// The task returns no suggestions; the provider keeps and shows them itself.
    /// </summary>
    Task GetSuggestionsAsync(string searchTerm);
    void ClearSuggestions();
}
