/*
 * Backs the direct-call tab of the favorites editor. It validates the name and phone number the
 * user enters and fills SearchResult with address-book suggestions for a search term. The three
 * input fields are reset each time the view deactivates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using Splat;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Common;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models;
using CYTEREN.UI.ViewModels.Controls;

namespace CYTEREN.UI.ViewModels.Widgets.Favorites.Editor
{
  public class FavoriteEditorDirectCallTabViewModel : DisposableReactiveValidationObject, ISuggestionProvider, IActivatableViewModel
  {
    private bool _disposed;
    private readonly CompositeDisposable _cleanUp = [];
    private readonly IOneHubContactService _oneHubContactService;

    public ObservableCollection<EntityStatusViewModel> SearchResult { get; } = [];

    [Reactive]
    public string? SearchTerm { get; set; }

    [Reactive]
    public string? Name { get; set; }

    [Reactive]
    public string? PhoneNumber { get; set; }

    #region IActivatableViewModel

    public ViewModelActivator Activator { get; } = new ViewModelActivator();

    #endregion

    public FavoriteEditorDirectCallTabViewModel(IOneHubContactService? oneHubContactService = null)
    {
      // Uses the injected service, or resolves one from the Splat locator when none is given.
      _oneHubContactService = oneHubContactService ?? Locator.Current.GetService<IOneHubContactService>();

      // The disposable is disposed on deactivation, which runs Reset and leaves the inputs empty
      // for the next time the tab opens.
      this.WhenActivated(disposable =>
      {
        Disposable
          .Create(Reset)
          .DisposeWith(disposable);
      });

      _cleanUp.Add(this
        .ValidationRule(
          x => x.Name,
          name => !string.IsNullOrWhiteSpace(name),
          "Name should not be empty."));

      // Accepts digits with an optional leading plus, so the empty string left by Reset fails this
      // rule.
      _cleanUp.Add(this
        .ValidationRule(
          x => x.PhoneNumber,
          phone => Regex.IsMatch(phone ?? string.Empty, @"^\+?\d+$"),
          LocalizationResource.RedirectionValidationInvalidNumber));
    }

    public bool IsSearchTermValid(string searchTerm)
    {
      return !string.IsNullOrEmpty(searchTerm);
    }

    public async Task GetSuggestionsAsync(string searchTerm)
    {
      // Earlier suggestions are disposed and removed before the service call, so results never mix
      // across searches.
      ClearSuggestions();

      List<OneHubContact> foundContacts = await _oneHubContactService.GetContactsAsync(5, 0, searchTerm, string.Empty, OneHubContactDisplayType.AllPhoneNumbers, OneHubOrderDirection.Ascending);

      // Each contact becomes an address-book entry built from its default phone number and display
      // name.
      SearchResult.AddRange(foundContacts.Select(contact => new EntityStatusViewModel(
        EntityStatusGroup.AddressBook,
        contact.DefaultPhoneNumber,
        contact.DisplayName)));
    }

    public void CancelSearch()
    {
    }

    /// <summary>
    /// The entries are disposed before the collection is emptied.
    /// </summary>
    public void ClearSuggestions()
    {
      foreach (EntityStatusViewModel entityStatusViewModel in SearchResult)
      {
        entityStatusViewModel.Dispose();
      }

      SearchResult.Clear();
    }

    internal void Reset()
    {
      SearchTerm = string.Empty;
      Name = string.Empty;
      PhoneNumber = string.Empty;
    }

    protected override void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          _cleanUp?.Dispose();
        }

        _disposed = true;
      }

      base.Dispose(disposing);
    }
  }
}
