using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Widgets.Redirects.Controls;
using Splat;

namespace CYTEREN.UI.ViewModels.FocusArea.Controls;

/// <summary>
/// Represents a view model for managing unconditional redirects.
/// </summary>
public class OwnAlwaysRedirectsViewModel : DisposableReactiveObject
{
    private readonly IDialogService _dialogService;
    private bool _disposed;
    private readonly IDisposable _areRedirectionsDisabledSubscribe;
    private readonly IDisposable _toggleRedirectionsDescriptionSubscribe;
    private readonly ReadOnlyObservableCollection<RedirectViewModel> _ownAlwaysRedirections;
    /// <summary>
    /// ReplaySubject(1) so a late subscriber still learns that the dialog was opened.
    /// </summary>
    private readonly ReplaySubject<Unit> _redirectSettingsDialogOpenedSubject = new(1);



    /// <summary>
    /// Initializes an instance of the <see cref="OwnAlwaysRedirectsViewModel" /> type.
    /// </summary>
    public OwnAlwaysRedirectsViewModel(
        IOneHubRedirectService oneHubRedirectService = null,
        IDialogService dialogService = null,
        IScheduler scheduler = null)
    {
        oneHubRedirectService ??= Locator.Current.GetService<IOneHubRedirectService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

        // Only the user's own unconditional redirects are kept; group redirects are left out. Sort
        // order is numbers without "+" first, then shorter before longer, then by text. For
        // example, "200", "1234", "+4930". A null number sorts as no "+" with length 0, so it
        // comes first. All on an empty list is true, so with no redirects AreRedirectionsDisabled
        // is true and the button offers to enable all.
        _areRedirectionsDisabledSubscribe =
        oneHubRedirectService

        // Connect (Get Change Sets)
        .Connect()

        // Filter (Filter Change Sets)
        .Filter(redirect => !redirect.IsGroupRedirect && redirect.RedirectType == OneHubRedirectType.Unconditional)

        // Transform (Transform Change Sets so that our Model is presentable by the View)
        .Transform(uciRedirectSetting => new RedirectViewModel(uciRedirectSetting))

        // Sort & Re-Sort (Sorting for the ListBox that depicts the redirects)
        .Sort(
            SortExpressionComparer<RedirectViewModel>.Ascending(x => x.PhoneNumber?.StartsWith("+") ?? false)
            .ThenByAscending(x => x.PhoneNumber?.Length ?? 0)
            .ThenByAscending(x => x.PhoneNumber ?? string.Empty),
            resetThreshold: 50)

        // Observe on Main Thread Scheduler in Rx World so that we don't have to worry about UI Threads
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)

        // Bind (Bind data to our Observable Collection)
        .Bind(out _ownAlwaysRedirections)

        // DisposeMany (Dispose removed view models)
        .DisposeMany()

        // AutoRefresh (When one the Models has property changes, be notified here)
        .AutoRefresh(x => x.IsEnabled)

        // Convert Observable to Property
        .ToCollection()
        .Select(x => x.All(y => !y.IsEnabled))
        .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
        .ToPropertyEx(this, x => x.AreRedirectionsDisabled);


        // The button text follows AreRedirectionsDisabled. True shows the enable-all text; false
        // shows the disable-all text.
        _toggleRedirectionsDescriptionSubscribe = this
        .WhenAnyValue(x => x.AreRedirectionsDisabled)
        .Select(areRedirectionsDisabled =>
        {
            return areRedirectionsDisabled ? LocalizationResource.FocusAreaOwnAlwaysRedirectionEnableAll : LocalizationResource.FocusAreaOwnAlwaysRedirectionDisableAll;
        })
        .ToPropertyEx(this, x => x.ToggleRedirectionsDescription);


        CommandOpenRedirectSettingsDialog = ReactiveCommand.Create(OpenRedirectSettingsDialog);

        CommandToggleRedirections = ReactiveCommand.CreateFromTask(ToggleRedirectionsAsync);
    }



    /// <summary>
    /// Gets a value indicating whether redirections are disabled.
    /// </summary>
    [ObservableAsProperty] public bool AreRedirectionsDisabled { get; }

    /// <summary>
    /// The description for the toggle redirections button in the UI.
    /// </summary>
    [ObservableAsProperty] public string ToggleRedirectionsDescription { get; }

    /// <summary>
    /// Gets the collection of unconditional redirect view models.
    /// </summary>
    public ReadOnlyObservableCollection<RedirectViewModel> OwnAlwaysRedirections => _ownAlwaysRedirections;



    /// <summary>
    /// Observable stream triggered when the redirect settings dialog is opened.
    /// </summary>
    public IObservable<Unit> RedirectSettingsDialogOpened => _redirectSettingsDialogOpenedSubject.AsObservable();

    /// <summary>
    /// Command for opening the redirect settings dialog.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandOpenRedirectSettingsDialog { get; }

    /// <summary>
    /// Command for toggling all unconditional redirections on or off.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CommandToggleRedirections { get; }



    private void OpenRedirectSettingsDialog()
    {
        // The signal is raised before the dialog is shown, so listeners react first.
        _redirectSettingsDialogOpenedSubject.OnNext(Unit.Default);

        var settingsViewModel = new SettingsViewModel(SettingsCategory.Redirection, SettingsSection.Redirections);
        _dialogService.Show(settingsViewModel, nameof(SettingsViewModel));
    }

    private async Task ToggleRedirectionsAsync()
    {
        Tracking.TrackMetrics("FocusArea", "ToggleRedirections");

        // The flag is read once, before any redirect changes. AutoRefresh recomputes
        // AreRedirectionsDisabled as each redirect flips. A single enabled redirect is enough for
        // false to be passed to every visible one.
        var currentlyDisabled = AreRedirectionsDisabled;
        // Redirects with Visible false are left untouched. The calls run concurrently, and the
        // command ends when all have finished. If any call fails, the command's ThrownExceptions
        // reports it.
        await Task.WhenAll(_ownAlwaysRedirections.Where(ownAlwaysRedirection => ownAlwaysRedirection.Visible).Select(ownAlwaysRedirection => ownAlwaysRedirection.SetRedirectAsync(currentlyDisabled)).ToList());
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                // Ending this subscription also disposes the redirect view models through
                // DisposeMany.
                _areRedirectionsDisabledSubscribe?.Dispose();
                _toggleRedirectionsDescriptionSubscribe?.Dispose();

                _redirectSettingsDialogOpenedSubject?.Dispose();
                CommandOpenRedirectSettingsDialog?.Dispose();
                CommandToggleRedirections?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
