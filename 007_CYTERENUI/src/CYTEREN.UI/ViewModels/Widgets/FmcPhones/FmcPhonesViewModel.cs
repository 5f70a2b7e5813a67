/*
 * Lists FMC phones as a widget. Phones from the FMC phone service are wrapped in FmcPhoneViewModel
 * items, kept sorted by number, and bound to a read-only collection on the UI scheduler. One
 * command opens the settings dialog at the FMC phones section of the redirection category. The
 * single pipeline subscription and the command are released in Dispose.
 */
using ReactiveUI;

using SolvaRia.Utils.Utils;

using CYTEREN.Domain.Services.FmcPhone;
using CYTEREN.Domain.Services.FmcPhone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.FmcPhones.Controls;
using CYTEREN.UI.Various;
using CYTEREN.Utils.Extensions;

using Splat;

using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

using DynamicData;
using DynamicData.Binding;

namespace CYTEREN.UI.ViewModels.Widgets.FmcPhones;

public class FmcPhonesViewModel : WidgetViewModel, IContent, IDisposable
{
    private readonly IDialogService _dialogService;
    private readonly ReadOnlyObservableCollection<FmcPhoneViewModel> _fmcPhones;
    private readonly IDisposable? _fmcPhonesSubscribe;
    private bool _disposed;

    public ReadOnlyObservableCollection<FmcPhoneViewModel> FmcPhones => _fmcPhones;

    public ReactiveCommand<Unit, Unit> CommandOpenRedirectSettingsDialog { get; }

    public FmcPhonesViewModel(IOneHubFmcPhoneService? oneHubFmcPhoneService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
    {
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "FmcPones");
        oneHubFmcPhoneService ??= Locator.Current.GetService<IOneHubFmcPhoneService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>()!;

        // AutoRefresh re-emits an item when its Number changes, so Sort re-evaluates its position.
        // A null number compares as an empty string, so phones without a number come first, for
        // example null, "100", "200". Change sets with more than 25 changes reset the bound
        // collection, and DisposeMany disposes each FmcPhoneViewModel, and with it its proxy, when
        // the phone is removed.
        _fmcPhonesSubscribe = oneHubFmcPhoneService?.Connect()
            .Transform(uciFmcPhone => new FmcPhoneViewModel(uciFmcPhone))
            .AutoRefresh(x => x.Number)
            .Sort(SortExpressionComparer<FmcPhoneViewModel>.Ascending(x => x.Number ?? string.Empty))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _fmcPhones, resetThreshold: 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in fmc phones observable pipeline");

        CommandOpenRedirectSettingsDialog = ReactiveCommand.Create(OpenRedirectSettingsDialog);
    }

    private void OpenRedirectSettingsDialog()
    {
        // A new settings view model is created on each command run, so every dialog opens at the
        // FMC phones section of the redirection settings.
        SettingsViewModel viewModel = new(SettingsCategory.Redirection, SettingsSection.FmcPhones);
        _dialogService.Show(viewModel, viewModelKey: "SettingsViewModel");
    }

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _fmcPhonesSubscribe?.Dispose();
                CommandOpenRedirectSettingsDialog?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Workspace metadata for this widget: SingleAttach type in the telephony group, a default size
    /// of 6 high by 4 wide and a minimum of 4 by 3.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new()
    {
        Title = LocalizationResource.CommonFmcPhones,
        IconName = "ifmc.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType = WorkspaceFrameContentType.FmcPhones,
        AttachableGroup = AttachableGroup.Telephony,
        AttachableType = AttachableType.SingleAttach,
        DefaultHeight = 6,
        DefaultWidth = 4,
        MinimalHeight = 4,
        MinimalWidth = 3
    };
}
