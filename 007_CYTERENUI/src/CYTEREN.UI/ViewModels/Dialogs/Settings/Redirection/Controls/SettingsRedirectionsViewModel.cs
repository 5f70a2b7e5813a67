/*
 * Lists the redirects supplied by the redirect service for the settings dialog, one row view model
 * per visible redirect, and shows only those whose type matches SelectedRedirectType. Service data
 * flows into _redirectCache, and two pipelines read from that cache: a filtered, sorted view bound
 * to Redirects, and an aggregate IsValid. The sort puts non-group redirects first, then numbers
 * without "+" before those with it, then shorter before longer, then text order, so "123" comes
 * before "4567", which comes before "+491". Activation resets every row, and saving pushes changed
 * rows back to the service.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.Various;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Redirection.Controls;

public class SettingsRedirectionsViewModel :
    SettingsSectionViewModel
{
    private bool _disposed;
    private readonly IOneHubRedirectService _oneHubRedirectService;

    private readonly CompositeDisposable _cleanUp = new();
    private readonly ReadOnlyObservableCollection<SettingsRedirectViewModel> _redirects;
    /// <summary>
    /// Keyed by RedirectId, so a second item with the same id replaces the first.
    /// </summary>
    private readonly SourceCache<SettingsRedirectViewModel, string> _redirectCache = new(x => x.RedirectId);

    public override SettingsSection SettingsSection => SettingsSection.Redirections;
    [ObservableAsProperty]
    public bool IsValid { get; }
    [Reactive]
    public OneHubRedirectType SelectedRedirectType { get; set; }
    public ReadOnlyObservableCollection<SettingsRedirectViewModel> Redirects => _redirects;
    
    public SettingsRedirectionsViewModel(
        IOneHubRedirectService? oneHubRedirectService = null,
        IScheduler? scheduler = null)
    {
        _oneHubRedirectService = oneHubRedirectService.EnsureService();

        Anchor = new AnchorViewModel(LocalizationResource.CommonRedirectionPlural,
            ImageManager.GetImageUri("redirect.svg"));
        // WhenValueChanged in the filter pipeline emits this current value, so the first list
        // shows dynamic redirects.
        SelectedRedirectType = OneHubRedirectType.Dynamic;

        // Invisible redirects are dropped before they reach the cache, so they are never saved or
        // counted in IsValid. DisposeMany disposes a row view model when its redirect leaves the
        // stream or when the pipeline ends.
        _oneHubRedirectService
            .Connect()
            .Filter(redirect => redirect.Visible)
            .Transform(redirect => new SettingsRedirectViewModel(redirect))
            .DisposeMany()
            .PopulateInto(_redirectCache)
            .DisposeWith(_cleanUp);

        // Filter by the redirect type selected by the user and sort
        _redirectCache.Connect()
            .Filter(
                this.WhenValueChanged(x => x.SelectedRedirectType)
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .Select(FilterRedirectSettings))
            .Sort(
                SortExpressionComparer<SettingsRedirectViewModel>
                    .Ascending(x => x.IsGroupRedirect)
                    .ThenByAscending(x => x.PhoneNumber?.StartsWith("+") ?? false)
                    .ThenByAscending(x => x.PhoneNumber?.Length ?? 0)
                    .ThenByAscending(x => x.PhoneNumber ?? string.Empty))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _redirects)
            .Subscribe()
            .DisposeWith(_cleanUp);

        // Covers every cached row, including rows hidden by the type filter. AutoRefresh
        // re-evaluates the result whenever any row's IsValid changes.
        _redirectCache.Connect()
            .AutoRefresh(x => x.IsValid)
            .ToCollection()
            .Select(allItems => allItems.All(i => i.IsValid))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.IsValid)
            .DisposeWith(_cleanUp);

        // Calls ResetRedirect on every cached row, including rows of the type not currently shown,
        // on each activation.
        this.WhenActivated((CompositeDisposable disposable) =>
        {
            // Reset all redirects when activated
            foreach (var redirectViewModel in _redirectCache.Items)
            {
                redirectViewModel.ResetRedirect();
            }
        });
    }

    public override bool IsChanged()
    {
        // True if any row of any type has changed values or a changed enabled state.
        return _redirectCache.Items.Any(vm => vm.IsChanged() || vm.IsEnabledChanged());
    }

    /// <summary>
    /// Calls are awaited one at a time, so an exception stops the remaining rows and skips
    /// base.DoAfterSave. For each row, value updates are sent before the enable or disable call.
    /// </summary>
    protected override async Task DoAfterSave()
    {
        foreach (var redirectSettingVm in _redirectCache.Items)
        {
            var redirectId = redirectSettingVm.RedirectId;
            if (redirectSettingVm.IsChanged())
            {
                // Only PhoneNumber targets send the destination number; every other target type
                // sends the mailbox. Both branches pass the same Timeout.
                switch (redirectSettingVm.RedirectTargetType)
                {
                    case OneHubRedirectTargetType.PhoneNumber:
                        var destinationPhoneNumber = redirectSettingVm.DestinationPhoneNumber;
                        var phoneNumberTimeout = redirectSettingVm.Timeout;
                        await _oneHubRedirectService.UpdateRedirectAsync(redirectId,
                            destinationPhoneNumber,
                            phoneNumberTimeout);
                        break;
                    default:
                        var destinationMailbox = redirectSettingVm.DestinationMailbox;
                        var mailboxTimeout = redirectSettingVm.Timeout;
                        await _oneHubRedirectService.UpdateRedirectAsync(redirectId,
                            destinationMailbox,
                            mailboxTimeout);
                        break;
                }
            }

            if (redirectSettingVm.IsEnabledChanged())
            {
                if (redirectSettingVm.IsEnabled)
                {
                    await _oneHubRedirectService.EnableRedirectAsync(redirectId);
                }
                else
                {
                    await _oneHubRedirectService.DisableRedirectAsync(redirectId);
                }
            }
        }

        await base.DoAfterSave();
    }
    
    /// <summary>
    /// Each selected type yields a new predicate, and DynamicData re-applies it to all cached
    /// items.
    /// </summary>
    private Func<SettingsRedirectViewModel, bool> FilterRedirectSettings(
        OneHubRedirectType redirectType)
    {
        return redirectSetting => redirectSetting.RedirectType == redirectType;
    }
    
    /// <summary>
    /// The cache is disposed before the subscriptions that read from it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _redirectCache.Dispose();
                _cleanUp.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
