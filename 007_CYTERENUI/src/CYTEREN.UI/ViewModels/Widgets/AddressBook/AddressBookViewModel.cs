/*
 * Presents the address book as a widget: contacts streamed by the address book service are bound
 * into a read-only collection for the view, and commands open dialogs to show, create and edit
 * contacts and ask before deleting one. Reloads are triggered by throttled filter changes, by the
 * contact service's added-contact events, and by show, edit and delete commands that return true.
 * Creating is enabled by the "addressbook" permission, and editing and deleting are disabled while
 * the filter's folder is of type Recent. All subscriptions are collected in one disposable set,
 * which is released before the commands, the service and the filter view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.Base;
using DynamicData;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.AddressBook
{
    public class AddressBookViewModel : WidgetViewModel, IContentFilter<AddressBookFilterViewModel>
    {
        /// <summary>
        /// Holds every subscription made in the constructor so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _cleanUp = new CompositeDisposable();
        private bool _disposed;
        private readonly IAddressBookService _addressBookService;
        private readonly IOneHubContactService _oneHubContactService;
        private readonly IPhoneService _phoneService;
        private readonly IDialogService _dialogService;
        private readonly ReadOnlyObservableCollection<OneHubContact> _contacts;
        /// <summary>
        /// Read only by the editDeleteAllowed stream in the constructor; when it is null, editing
        /// and deleting stay enabled.
        /// </summary>
        [Reactive] private AddressBookFilter AddressBookFilter { get; set; }
        [Reactive] public AddressBookFilterViewModel FilterViewModel { get; set; }

        /// <summary>
        /// Explicit interface member that casts on set, so assigning any filter view model of
        /// another type throws InvalidCastException.
        /// </summary>
        Base.ContentFilterViewModel IContentFilter.FilterViewModel { get => FilterViewModel; set => FilterViewModel = (AddressBookFilterViewModel)value; }

        [ObservableAsProperty]
        public bool IsAddressBookGranted { get; }

        /// <summary>
        /// Static widget metadata: default size is 4 wide by 6 high, and the minimum is 4 wide by 3
        /// high.
        /// </summary>
        public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
        {
            Title = LocalizationResource.CommonAddressBook,
            IconName = "contacts.svg",
            ImageCategory = ImageCategory.Common,
            WorkspaceFrameContentType = WorkspaceFrameContentType.AddressBook,
            AttachableGroup = AttachableGroup.Telephony,
            AttachableType = CYTEREN.UI.Controls.AttachableType.Embedded,
            WorkspaceFrameContentFilterType = typeof(Models.Workspace.Filter.AddressBookWorkspaceFrameContentFilter),
            WorkspaceFrameContentInfoType = null,
            DefaultHeight = 6,
            DefaultWidth = 4,
            MinimalHeight = 3,
            MinimalWidth = 4
        };

        public ReadOnlyObservableCollection<OneHubContact> Contacts => _contacts;

        [Reactive] public OneHubContact SelectedContact { get; set; }

        public ReactiveCommand<Unit, Unit> LoadAddressBookEntriesCommand { get; }

        public ReactiveCommand<OneHubContact, bool> ShowContactCommand { get; }

        public ReactiveCommand<OneHubContact, bool> EditContactCommand { get; }

        public ReactiveCommand<string, bool> DeleteContactCommand { get; }

        public ReactiveCommand<Unit, bool> CreateContactCommand { get; }

        public ReactiveCommand<string, Unit> PlaceCallCommand { get; }

        private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

        public AddressBookViewModel(
            IAddressBookService? addressBookService = null,
            IOneHubContactService? oneHubContactService = null,
            IOneHubMeService? oneHubMeService = null,
            IPhoneService? phoneService = null,
            IDialogService? dialogService = null,
            IScheduler? scheduler = null)
        {
            Tracking.TrackMetrics("WidgetType", "AddressBook");

            // Each dependency not passed in is resolved from the Splat locator, so tests can
            // inject fakes while production passes none.
            _addressBookService = addressBookService ?? Locator.Current.GetService<IAddressBookService>();
            _oneHubContactService = oneHubContactService ?? Locator.Current.GetService<IOneHubContactService>();
            _phoneService = phoneService ?? Locator.Current.GetService<IPhoneService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

            // The me-service is needed only to build the permission property below, so it is kept
            // in a local rather than a field.
            oneHubMeService ??= Locator.Current.GetService<IOneHubMeService>();

            // Merging with ActivatedOnce re-emits the current filter view model at activation, so
            // a filter set before activation still gets subscribed. Switch drops the previous
            // filter's FilterChanged stream when the view model is replaced. SkipUntil ignores
            // changes before activation. Throttle keeps only the last change after 75 ms of quiet,
            // so three changes 20 ms apart cause one reload.
            this.WhenAnyValue(x => x.FilterViewModel)
                .Merge(ActivatedOnce.Select(_ => FilterViewModel))
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .WhereNotNull()
                .Select(filterViewModel => filterViewModel.FilterChanged)
                .Switch()
                .SkipUntil(ActivatedOnce)
                .Throttle(TimeSpan.FromMilliseconds(75), scheduler ?? RxApp.TaskpoolScheduler)
                .Subscribe(ReloadEntries)
                .DisposeWith(_cleanUp);

            // Bind assigns the readonly _contacts field to a collection that follows the service's
            // change set; changes are moved to the main thread because the view binds to it.
            _addressBookService?.ConnectContacts()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Bind(out _contacts)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Only permission events named "addressbook" pass; StartWith seeds the property with
            // the current grant state so it is valid before any change event arrives.
            oneHubMeService.PermissionChanged.Where(permission => permission.Name == "addressbook")
                .Select(permission => permission.Granted)
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .StartWith(oneHubMeService.IsPermissionGranted("addressbook"))
                .ToPropertyEx(this, x => x.IsAddressBookGranted)
                .DisposeWith(_cleanUp);

            IObservable<bool> permissionGranted = this.WhenAnyValue(x => x.IsAddressBookGranted);
            // A null filter gives null from the conditional access, which is not equal to Recent,
            // so the result is true and editing is allowed.
            IObservable<bool> editDeleteAllowed =
                this.WhenAnyValue(x => x.AddressBookFilter)
                    .Select(folder => folder?.ContactFolder.FolderType != OneHubContactFolderType.Recent);

            // Load passes false as the second argument, whereas every reload passes true.
            LoadAddressBookEntriesCommand = ReactiveCommand.Create(Load);
            CreateContactCommand = ReactiveCommand.CreateFromTask<Unit, bool>(_ => CreateContactAsync(), permissionGranted);
            ShowContactCommand = ReactiveCommand.CreateFromTask<OneHubContact, bool>(ShowContactAsync);
            EditContactCommand = ReactiveCommand.Create<OneHubContact, bool>(EditContact, editDeleteAllowed);
            DeleteContactCommand = ReactiveCommand.CreateFromTask<string, bool>(DeleteContactAsync, editDeleteAllowed);
            PlaceCallCommand = ReactiveCommand.CreateFromTask<string>(PlaceCallAsync);

            // Contacts added elsewhere trigger a reload with no filter.
            _oneHubContactService.ContactAdded.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => ReloadEntries(null))
                .DisposeWith(_cleanUp);

            // Show, edit and delete return true when data changed; each such result reloads with a
            // null filter.
            ShowContactCommand.Subscribe(shouldReload =>
            {
                if (shouldReload) ReloadEntries(null);
            }).DisposeWith(_cleanUp);
            EditContactCommand.Subscribe(shouldReload =>
            {
                if (shouldReload) ReloadEntries(null);
            }).DisposeWith(_cleanUp);
            DeleteContactCommand.Subscribe(shouldReload =>
            {
                if (shouldReload) ReloadEntries(null);
            }).DisposeWith(_cleanUp);
        }

        private void ReloadEntries(AddressBookFilter? filter)
        {
            // Forwards the given filter, or null from the command and event handlers, with true as
            // the second argument.
            _addressBookService.Load(filter, true);
        }

        private void Load()
        {
            _addressBookService.Load(null, false);
        }

        private async Task<bool> CreateContactAsync()
        {
            try
            {
                // A blank contact is built from the detail blocks of the scheme fetched from the
                // contact service.
                var newContact = new OneHubContact((await _oneHubContactService.GetSchemeAsync()).DetailBlocks);
                var addressBookEditCardViewModel =
                    new AddressBookEditCardViewModel(null, newContact,
                        FilterViewModel.ContactFolders?.ToList(), true);
                // The dialog reports its result only through the callback, so null (no callback)
                // and false both end as false.
                bool? dialogResult = null;
                _dialogService.ShowDialog(addressBookEditCardViewModel, nameof(AddressBookEditCardViewModel),
                    b => { dialogResult = b; });
                return dialogResult.HasValue && dialogResult.Value;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        private async Task<bool> ShowContactAsync(OneHubContact contact)
        {
            try
            {
                var addressBookViewModel =
                    await AddressBookCardViewModel.Instance(contact, FilterViewModel.ContactFolders?.ToList());
                if (addressBookViewModel == null)
                {
                    return false;
                }

                _dialogService.ShowDialog(addressBookViewModel, nameof(AddressBookCardViewModel));
                // Read once ShowDialog returns; true makes the subscriber reload the list.
                return addressBookViewModel.WasEdited;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        private bool EditContact(OneHubContact contact)
        {
            try
            {
                var addressBookEditCardViewModel = new AddressBookEditCardViewModel(null, contact,
                    FilterViewModel.ContactFolders?.ToList());

                // Contacts that are not editable get a message instead of the edit dialog.
                if (addressBookEditCardViewModel.Contact.IsEditable)
                {
                    bool? dialogResult = null;
                    _dialogService.ShowDialog(addressBookEditCardViewModel,
                        nameof(AddressBookEditCardViewModel), b => { dialogResult = b; });
                    return dialogResult.HasValue && dialogResult.Value;
                }

                _dialogService.ShowMessage(LocalizationResource.AddressBookCannotEdit, string.Empty);
                return false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other dialog methods there is no catch here, so an exception from the service
        /// faults the command.
        /// </summary>
        private async Task<bool> DeleteContactAsync(string contactId)
        {
            // ShowMessage returns a nullable bool, and only an explicit true goes on to delete.
            if (!GetConfirmationByUser())
            {
                return false;
            }

            // The service reports failure by returning the exception instead of throwing, so null
            // means the delete succeeded.
            var rpcException = await _oneHubContactService.DeleteContactAsync(contactId);
            // error occured
            if (rpcException != null)
            {
                // PermissionDenied selects the access-denied text; both format strings get an
                // empty string for their placeholder.
                var message = rpcException.StatusCode == Grpc.Core.StatusCode.PermissionDenied
                    ? string.Format(LocalizationResource.AddressBookDeleteFailedAccessDenied, string.Empty)
                    : string.Format(LocalizationResource.AddressBookDeleteFailed, string.Empty);
                _dialogService.ShowMessage(message, string.Empty);
                return false;
            }

            return true;
        }

        private bool GetConfirmationByUser()
        {
            var dialogResult = _dialogService.ShowMessage(LocalizationResource.AddressBookDeleteContactConfirm,
                string.Empty);
            return dialogResult.HasValue && dialogResult.Value;
        }

        private async Task PlaceCallAsync(string phoneNumber)
        {
            Tracking.TrackMetrics("PlaceCall", "AddressBook");
            // Calls are placed with ReturnCall as the number source and empty strings for the
            // other text arguments.
            await _phoneService.PlaceCallWithPhoneAsync(phoneNumber, string.Empty, PhoneNumberSource.ReturnCall, "");
        }

        /// <summary>
        /// The _disposed flag makes later calls do no work here, but base.Dispose still runs on
        /// every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Subscriptions are ended first, so setting FilterViewModel to null below no
                    // longer feeds the filter pipeline and triggers no reload.
                    _cleanUp.Dispose();
                    LoadAddressBookEntriesCommand?.Dispose();
                    CreateContactCommand?.Dispose();
                    ShowContactCommand?.Dispose();
                    EditContactCommand?.Dispose();
                    DeleteContactCommand?.Dispose();
                    PlaceCallCommand?.Dispose();
                    _addressBookService?.Dispose();
                    FilterViewModel?.Dispose();
                    FilterViewModel = null;
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
