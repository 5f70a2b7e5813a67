/*
 * Mirrors the VIP list from the VIP service into a bindable, read-only collection of status view
 * models for the top bar, and offers a command that opens the VIP management dialog. The
 * constructor builds the whole pipeline once, and its subscription lives in _cleanUp until
 * disposal.
 */
using DynamicData;
using NLog;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Services.User;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.EditVips;
using SolvaRia.Utils.Utils;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYTEREN.Utils.Extensions;
using CYTEREN.UI.Models;
using CYTEREN.Domain.Services.Vip;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Presence;
using CYTEREN.Domain.Services.Me;
using CYTEREN.UI.Services.Avatars;
using System.Collections.ObjectModel;

namespace CYTEREN.UI.ViewModels
{
    /// <summary>
    /// Top bar VIP quick-access panel - reactive observable collection binding
    /// </summary>
    public class TopBarVipsViewModel : DisposableReactiveObject
    {
        private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
        private readonly CompositeDisposable _cleanUp = [];
        private readonly IDialogService _dialogService;
        private bool _disposed;

        /// <summary>
        /// Must be a field rather than an auto-property because Bind fills it through an out
        /// parameter in the constructor.
        /// </summary>
        private readonly ReadOnlyObservableCollection<EntityStatusViewModel> _entityStatusViewModels;
        public ReadOnlyObservableCollection<EntityStatusViewModel> EntityStatusViewModels => _entityStatusViewModels;

        public ReactiveCommand<Unit, Unit> CommandOpenEditVipsDialog { get; }

        /// <summary>
        /// If no scheduler is passed, collection changes are delivered on the ReactiveUI main
        /// thread scheduler, so bound views are only updated on that thread.
        /// </summary>
        public TopBarVipsViewModel(IVipService? vipService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
        {
            _dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();

            vipService ??= Splat.Locator.Current.GetService<IVipService>();

            // Each VIP entry becomes an EntityStatusViewModel with all other arguments left null.
            // DisposeMany disposes those view models when their entries are removed or when the
            // subscription ends, which happens through _cleanUp.
            vipService
                .Connect()
                .Transform(userDetails => new EntityStatusViewModel(userDetails,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null))
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _entityStatusViewModels)
                .DisposeMany()
                .SubscribeWithErrorLogging(_logger, "Error in top bar VIPs observable pipeline")
                .DisposeWith(_cleanUp);

            CommandOpenEditVipsDialog = ReactiveCommand.Create(OpenEditVipsDialog);
        }

        private void OpenEditVipsDialog() =>
            _dialogService.Show<ManageVipsViewModel>(
                nameof(ManageVipsViewModel));

        /// <summary>
        /// The _disposed flag makes repeat calls skip the cleanup, but base.Dispose still runs on
        /// every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _cleanUp.Dispose();
                    CommandOpenEditVipsDialog?.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
