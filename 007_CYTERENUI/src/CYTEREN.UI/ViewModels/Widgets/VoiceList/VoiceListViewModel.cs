/*
 * Presents a widget listing voicemails and recorded calls, built from one DynamicData pipeline
 * that merges the voicemail and monitor list services. Each incoming entry gets a name lookup when
 * needed, is wrapped in a proxy, is filtered by the folder chosen in the filter view model, and
 * becomes an entry view model bound on the UI scheduler. Changes to the filter, and the Outlook
 * connection turning on, trigger Reload, which clears one service and loads the other. All
 * subscriptions, the services and the child view models are disposed together.
 */
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;
using Splat;
using CYTEREN.Domain.Models;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Various.Proxies.Lists.Filter;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Various.Interfaces;
using CYTEREN.Domain.Services.Various.Proxies.Interfaces;
using CYTEREN.Domain.WCF.Services.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.VoiceList.Controls;
using CYTEREN.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.ViewModels.Widgets.VoiceList
{
    /// <summary>
    /// Acts as the content filter for its widget frame and hands itself to the voice player view
    /// model it creates.
    /// </summary>
    public class VoiceListViewModel : WidgetViewModel, IContentFilter<VoiceListFilterViewModel>, IRequireVoicePlayerViewModel
    {
        private readonly IVoicemailListService _voicemailListService;
        private readonly IMonitorListService _monitorListService;
        private readonly IWcfService _wcfService;
        private bool _disposed;
        private IDisposable? _filterSubscribe;
        private readonly ReadOnlyObservableCollection<VoiceListEntryViewModel> _voicemailList;
        private readonly IDisposable _filterViewModelSubscribe;
        private readonly IDisposable _selectedVoiceListEntryChangedSubscribe;
        private readonly IDisposable? _voicemailListSubscribe;
        private readonly IDisposable _reloadSubscribe;

        /// <summary>
        /// Static widget metadata with a default size of 6 by 4 and a minimum of 3 by 2.
        /// </summary>
        public static AttachableInfo AttachableInfo { get; } = new()
        {
            Title = LocalizationResource.CommonVoicemailList,
            IconUri = ImageManager.GetIconUri("voicemail.svg"),
            WorkspaceFrameContentType = WorkspaceFrameContentType.VoiceList,
            AttachableGroup = AttachableGroup.Telephony,
            AttachableType = AttachableType.Template,
            WorkspaceFrameContentFilterType = typeof(VoiceListWorkspaceFrameContentFilter),
            WorkspaceFrameContentInfoType = null,
            DefaultHeight = 6,
            DefaultWidth = 4,
            MinimalHeight = 3,
            MinimalWidth = 2
        };

        [Reactive]
        public VoiceListEntryViewModel? SelectedVoiceListEntryViewModel { get; set; }
        public ReadOnlyObservableCollection<VoiceListEntryViewModel> VoicemailList => _voicemailList;
        public VoicePlayerViewModel VoicePlayerViewModel { get; private set; }
        [Reactive]
        public VoiceListFilterViewModel? FilterViewModel { get; set; }
        ContentFilterViewModel? IContentFilter.FilterViewModel
        {
            get => FilterViewModel;
            set => FilterViewModel = (VoiceListFilterViewModel?)value;
        }
        public ReactiveCommand<Unit, Unit> LoadEntriesCommand { get; }

        public VoiceListViewModel(IUciConnectionService? uciConnectionService = null,
            IVoicemailListService? voicemailListService = null,
            IMonitorListService? monitorListService = null,
            IAudioPlayerService? audioPlayerService = null,
            IWcfService? wcfService = null,
            IScheduler? scheduler = null)
        {
            _voicemailListService = voicemailListService ?? Locator.Current.GetService<IVoicemailListService>()!;
            _monitorListService = monitorListService ?? Locator.Current.GetService<IMonitorListService>()!;
            _wcfService = wcfService ?? Locator.Current.GetService<IWcfService>()!;
            audioPlayerService ??= Locator.Current.GetService<IAudioPlayerService>();
            VoicePlayerViewModel = new VoicePlayerViewModel(this, _voicemailListService);

            // Only non-null selections are observed, so clearing the selection does not stop
            // playback. Selecting any entry stops the audio player.
            this._selectedVoiceListEntryChangedSubscribe = this.WhenAnyValue(x => x.SelectedVoiceListEntryViewModel)
                .WhereNotNull()
                .Subscribe((VoiceListEntryViewModel _) =>
            {
                audioPlayerService?.Stop();
            });

            // Each time a filter view model is assigned, the subscription to the previous one's
            // FilterChanged is dropped before subscribing to the new one, so only the current
            // filter drives Reload. The optional scheduler replaces both Rx schedulers in tests.
            _filterViewModelSubscribe =
                this.WhenAnyValue(x => x.FilterViewModel)
                    .WhereNotNull()
                    .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                    .Subscribe((VoiceListFilterViewModel x) =>
            {
                _filterSubscribe?.Dispose();
                _filterSubscribe = x.FilterChanged
                    .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                    .Subscribe(Reload);
            });

            // Entries from both services are merged into one change set, and names are resolved
            // asynchronously before wrapping. AutoRefresh on UciVoiceFolder makes the filter
            // re-check an entry when its folder changes. Because the filter reads FilterViewModel
            // without a null check, a filter view model must be assigned before entries arrive.
            // DisposeMany disposes entry view models when they leave the list.
            _voicemailListSubscribe = (_voicemailListService?.Connect()
                .Merge(_monitorListService?.Connect().ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)!)
                .TransformAsync(ResolveNumberToNameAsync)
                .Transform(uciVoicemailEntry => new VoiceListEntryProxy(uciVoicemailEntry))
                .AutoRefresh(proxy => proxy.UciVoiceFolder)
                .Filter(FilterVoicemailEntryLocal)
                .Transform(voicemailEntryProxy => new VoiceListEntryViewModel(voicemailEntryProxy, uciConnectionService, _voicemailListService, _monitorListService))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _voicemailList)
                .DisposeMany()
                .Subscribe());

            // Only the false-to-true transition matters, and Reload(null) reloads the currently
            // selected folder without an explicit filter.
            _reloadSubscribe = _wcfService.IsOutlookConnectedChanged.Where(isOutlookConnected => isOutlookConnected)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    Reload(null);
                });

            LoadEntriesCommand = ReactiveCommand.Create(Load);
        }


        /// <summary>
        /// Expects a selected entry, because the selection is dereferenced without a check. It
        /// returns false only when the selected id is null or empty, while all outputs are still
        /// filled.
        /// </summary>
        public bool TryGetVoiceMailInfo(out string voiceMailId, out DateTime voiceMailTimestamp, out UciVoiceFolder? uciVoiceFolder,
            out bool isRecordedCall)
        {
            var tmp = SelectedVoiceListEntryViewModel!.VoiceListEntryProxy;
            voiceMailId = SelectedVoiceListEntryViewModel.VoicemailId;
            voiceMailTimestamp = tmp.Timestamp;
            uciVoiceFolder = tmp.UciVoiceFolder;
            isRecordedCall = SelectedVoiceListEntryViewModel.IsRecordedCall;
            return !string.IsNullOrEmpty(voiceMailId);
        }

        private bool FilterVoicemailEntryLocal(VoiceListEntryProxy voiceListEntryProxy)
            => FilterViewModel!.SelectedFolder switch
            {
                VoicemailFolder.Voicemail => voiceListEntryProxy.UciVoiceFolder is UciVoiceFolder.Inbox or UciVoiceFolder.ToDo,
                VoicemailFolder.Old => voiceListEntryProxy.UciVoiceFolder == UciVoiceFolder.Old,
                _ => voiceListEntryProxy.UciVoiceFolder == UciVoiceFolder.RecordedCalls
            };

        /// <summary>
        /// The entry is changed in place and the same instance is returned. A lookup result that is
        /// null or empty keeps the existing name, so an unresolved number does not erase anything.
        /// </summary>
        private async Task<UciVoiceListEntry> ResolveNumberToNameAsync(UciVoiceListEntry uciVoiceListEntry)
        {
            if (!uciVoiceListEntry.Name.HasName())
            {
                string? name = await _wcfService.ResolveNumberToNameAsync(uciVoiceListEntry.PhoneNumber);
                if (!string.IsNullOrEmpty(name))
                {
                    uciVoiceListEntry.Name = name;
                }
            }

            return uciVoiceListEntry;
        }

        /// <summary>
        /// Exactly one service is loaded and the other is cleared, so the merged list never mixes
        /// recorded calls with voicemails. Loads started here pass true, while Load passes false.
        /// </summary>
        private void Reload(VoicemailListFilter? voicemailListFilter)
        {
            if (voicemailListFilter == null)
            {
                if (FilterViewModel!.SelectedFolder == VoicemailFolder.RecordedCalls)
                {
                    _voicemailListService!.Clear();
                    _monitorListService!.Load(null, true);
                }
                else
                {
                    _monitorListService!.Clear();
                    _voicemailListService!.Load(null, true);
                }
            }
            else if (voicemailListFilter.Folder == UciVoiceFolder.RecordedCalls)
            {
                _voicemailListService!.Clear();
                _monitorListService!.Load(new MonitorListFilter(voicemailListFilter), true);
            }
            else
            {
                _monitorListService!.Clear();
                _voicemailListService!.Load(voicemailListFilter, true);
            }
        }

        /// <summary>
        /// Loads only the service for the selected folder, with no filter and without clearing the
        /// other service.
        /// </summary>
        private void Load()
        {
            if (FilterViewModel!.SelectedFolder == VoicemailFolder.RecordedCalls)
            {
                _monitorListService!.Load(null, false);
                return;
            }

            _voicemailListService!.Load(null, false);
        }

        /// <summary>
        /// Subscriptions are disposed before the services and child view models they observe. The
        /// _disposed guard lets repeated calls skip that work while still calling the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _filterSubscribe?.Dispose();
                    _selectedVoiceListEntryChangedSubscribe?.Dispose();
                    _filterViewModelSubscribe?.Dispose();
                    _voicemailListSubscribe?.Dispose();
                    _reloadSubscribe?.Dispose();
                    LoadEntriesCommand?.Dispose();
                    _voicemailListService?.Dispose();
                    _monitorListService?.Dispose();
                    VoicePlayerViewModel?.Dispose();
                    FilterViewModel?.Dispose();

                    // Setting FilterViewModel to null does not reach the filter subscription,
                    // because that subscription is already disposed and WhereNotNull would drop
                    // the null anyway.
                    SelectedVoiceListEntryViewModel = null;
                    VoicePlayerViewModel = null!;
                    FilterViewModel = null!;
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
