/*
 * Backs the Microsoft Outlook settings section. It mirrors the Outlook service's connection state
 * and its contact folders, and offers commands to connect, disconnect, synchronize contacts and
 * open a contact-folder dialog. The constructor builds a live, filtered view of the cached folders
 * and turns the service's connection stream into IsConnected, which decides whether connect or
 * disconnect can run. Opening the folder dialog goes through an Interaction, so the view must
 * register a handler that supplies an owner window. The subscriptions and the commands are
 * released in Dispose.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Outlook;
using CYTEREN.Domain.Services.Outlook.Models;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Base;
using CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Dialogs;
using Splat;

namespace CYTEREN.UI.ViewModels.Dialogs.Settings.Extras.Controls
{
    /// <summary>
    /// ViewModel for the Microsoft section in the Settings dialog.
    /// </summary>
    public class SettingsExtrasMicrosoftViewModel : SettingsSectionViewModel
    {
        #region Fields

        private readonly IOutlookService _outlookService;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Guard flag so the managed cleanup in Dispose runs once even if Dispose is called again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Holds both constructor subscriptions; disposing it stops the folder binding and the
        /// IsConnected updates together.
        /// </summary>
        private readonly IDisposable? _cleanUp;

        #endregion

        #region SettingsSectionViewModel -

        /// <inheritdoc />
        public override SettingsSection SettingsSection => SettingsSection.ExtrasMicrosoft;

        #endregion

        #region Properties -

        /// <summary>
        /// Gets or sets the connected microsoft account name.
        /// </summary>
        [Reactive]
        public string ConnectedUsername { get; set; }

        /// <summary>
        /// Gets if the microsoft account is connected.
        /// </summary>
        [ObservableAsProperty]
        public bool IsConnected { get; }

        /// <summary>
        /// Assigned by Bind in the constructor and kept in sync with the service's cached folders
        /// from then on.
        /// </summary>
        readonly ReadOnlyObservableCollection<ContactFolderEx> _preferredContactFolders;

        /// <summary>
        /// Gets the collection of preferred <see cref="ContactFolderEx"/>.
        /// </summary>
        public ReadOnlyObservableCollection<ContactFolderEx> PreferredContactFolders => _preferredContactFolders;

        #endregion

        #region Commands -

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TIn, TOut}"/>, which connects to Outlook.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandConnect { get; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TIn, TOut}"/>, which disconnects from Outlook.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandDisconnect { get; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TIn, TOut}"/>, which synchronizes the Outlook contacts.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandSynchronize { get; }

        /// <summary>
        /// Gets the <see cref="ReactiveCommand{TIn, TOut}"/>, which opens the ContactFolders settings.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CommandOpenContactFolders { get; }

        #endregion

        #region Interactions -

        /// <summary>
        /// Gets the <see cref="Interaction{TIn, TOut}"/>, which opens the ContactFolders settings.
        /// </summary>
        public Interaction<Func<System.Windows.Window, bool?>, bool?> OpenContactFolders { get; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsExtrasMicrosoftViewModel"/> class.
        /// </summary>
        /// <param name="outlookService">An IOutlookService to use.</param>
        /// <param name="dialogService">An IDialogService to use.</param>
        public SettingsExtrasMicrosoftViewModel(IOutlookService? outlookService = null, IDialogService? dialogService = null)
        {
            // With no injected service, falls back to the Splat locator; the null-forgiving
            // operator assumes the service is registered there.
            _outlookService = outlookService
                ?? Locator.Current.GetService<IOutlookService>()!;

            _dialogService = dialogService
                ?? Locator.Current.GetService<IDialogService>()!;

            this.Anchor = new AnchorViewModel(LocalizationResource.SettingsExtrasMicrosoftOutlook, ImageManager.GetImageUri("gear.svg", ImageCategory.Common));

            // Initial snapshot only; afterwards this changes only through ConnectAsync or
            // DisconnectAsync, not through IsConnectedChanged.
            this.ConnectedUsername = _outlookService.ConnectedUsername;

            #region ObservableSubscribe -

            // AutoRefreshOnObservable re-runs the IsPreferred filter whenever a folder raises
            // IsPreferredChanged, so toggling a folder adds it to or removes it from
            // PreferredContactFolders without refetching the list.
            var cachedContactFoldersSubscribe = _outlookService
                .CachedContactFolders()
                .AutoRefreshOnObservable(f => f.IsPreferredChanged)
                .Filter(f => f.IsPreferred)
                .Bind(out _preferredContactFolders)
                .Subscribe();

            // Until IsConnectedChanged emits, IsConnected holds its default false, so connect
            // starts out enabled.
            var isConnectedSubscribe = _outlookService
                .IsConnectedChanged
                .ToPropertyEx(this, x => x.IsConnected);

            #endregion

            #region Commands & Interactions -

            // Both can-execute streams come from the same IsConnected value, so connect is enabled
            // only while disconnected and disconnect (below) only while connected.
            this.CommandConnect = ReactiveCommand.CreateFromTask(ConnectAsync,
                this.WhenAnyValue(x => x.IsConnected).Select(isConnected => !isConnected));

            this.CommandDisconnect = ReactiveCommand.CreateFromTask(DisconnectAsync,
                this.WhenAnyValue(x => x.IsConnected).Select(isConnected => isConnected));

            // No can-execute condition, so synchronization can be started whether or not an
            // account is connected.
            this.CommandSynchronize = ReactiveCommand.CreateFromTask(SynchronizeAsync);

            this.CommandOpenContactFolders = ReactiveCommand.CreateFromTask(OpenContactFoldersAsync);

            this.OpenContactFolders = new();

            #endregion

            // Covers only the subscriptions; the commands are disposed separately in Dispose.
            _cleanUp = Disposable.Create(() =>
            {
                cachedContactFoldersSubscribe.Dispose();
                isConnectedSubscribe.Dispose();
            });
        }

        #region Methods -

        private async Task ConnectAsync()
        {
            // On failure the method returns early and ConnectedUsername keeps its previous value.
            var isConnected = await _outlookService.TryConnectAsync();

            if (!isConnected)
                return;

            this.ConnectedUsername = _outlookService.ConnectedUsername;
        }

        private async Task DisconnectAsync()
        {
            // The username is cleared only when the service reports a successful disconnect.
            var isDisconnected = await _outlookService.TryDisconnectAsync();

            if (!isDisconnected)
                return;

            this.ConnectedUsername = string.Empty;
        }

        private async Task SynchronizeAsync()
        {
            await _outlookService.CacheContactsAsync();
        }

        private async Task OpenContactFoldersAsync()
        {
            // The view's registered handler receives ShowDialogContactFolders and calls it with an
            // owner window; with no handler registered, ReactiveUI raises an unhandled-interaction
            // exception.
            await this.OpenContactFolders.Handle(ShowDialogContactFolders);
        }

        /// <summary>
        /// Managed cleanup runs once, guarded by _disposed; the base class is still called on every
        /// invocation.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    _cleanUp?.Dispose();

                    // dispose commands
                    this.CommandConnect?.Dispose();
                    this.CommandDisconnect?.Dispose();
                    this.CommandSynchronize?.Dispose();
                    this.CommandOpenContactFolders?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }

        private bool? ShowDialogContactFolders(System.Windows.Window owner)
        {
            bool? dialogResult = default;

            // The result callback writes dialogResult, so the value returned is whatever the
            // callback set by the time ShowDialog returns, or null if it never ran.
            _dialogService.ShowDialog<SettingsExtrasContactFoldersViewModel>(
                nameof(SettingsExtrasContactFoldersViewModel), _ => dialogResult = _, owner, true, ScreenPosition.None);

            return dialogResult;
        }

        #endregion
    }
}
