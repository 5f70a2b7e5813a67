/*
 * Creates or edits an address book contact in an overlapped dialog. The constructor splits the
 * given folders into a public group (Global, System, Linked) and a private group. It preselects a
 * folder and rebinds ContactFolders whenever SelectedContactFolderGroup changes. Instance builds a
 * new contact from a name and a cleaned phone number, using the service's contact scheme.
 * Submitting stores the chosen folder on the contact and calls either create or update on the
 * contact service. For an existing contact, submit, cancel and close all reload the contact into
 * the owning card through RefreshDetails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Contact;
using CYTEREN.Domain.Services.Contact.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Utils;
using CYTEREN.UI.ViewModels.Controls;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using NLog;

namespace CYTEREN.UI.ViewModels.Widgets.AddressBook.Dialogs;

public class AddressBookEditCardViewModel : DialogViewModel
{
    private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Holds the constructor's subscriptions so Dispose can end them together.
    /// </summary>
    private readonly CompositeDisposable _cleanUp;
    private readonly IOneHubContactService _contactService;
    /// <summary>
    /// The card that opened the dialog; Instance passes null, and in that case RefreshDetails
    /// returns without doing anything.
    /// </summary>
    private readonly AddressBookCardViewModel _addressBookCard;
    private bool _disposed;
    private readonly ReadOnlyObservableCollection<OneHubContactFolder> _contactFolders;
    private readonly IDialogService _dialogService;

    [Reactive]
    public OneHubContactFolderGroup SelectedContactFolderGroup { get; set; }

    [Reactive]
    public OneHubContactFolder SelectedContactFolder { get; set; }

    /// <summary>
    /// Chooses create or update in SubmitAsyncEx, and skips reloading the card for new contacts.
    /// </summary>
    private readonly bool _isNewContact;

    public ReadOnlyObservableCollection<OneHubContactFolder> ContactFolders => _contactFolders;

    public OneHubContact Contact { get; }

    public List<OneHubContactFolderGroup> AddressBookTagGroups { get; }

    public bool IsContact { get; }

    public List<AnchorViewModel> Anchors { get; }

    public override DialogType DialogType => DialogType.Overlapped;

    public override DialogProperties? DialogProperties => new()
    {
        Title = LocalizationResource.CommonContact,
        Width = 1100,
        Height = 650
    };

    public override ReactiveCommand<Unit, Unit> SubmitAsyncCommand { get; }

    public AddressBookEditCardViewModel(AddressBookCardViewModel addressBookCard, OneHubContact contact, List<OneHubContactFolder> contactFolders, bool isNewContact = false, IOneHubContactService? contactService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
    {
        _cleanUp = new CompositeDisposable();

        {
            _contactService = contactService ?? Locator.Current.GetService<IOneHubContactService>();
            _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();
            _addressBookCard = addressBookCard;
            _isNewContact = isNewContact;
            
            // A contact with no folder gets the first public-type folder; otherwise the folder
            // with a matching Id is used. Either lookup yields null when nothing matches.
            var selectedContactFolder = contact.ContactFolder == null ? contactFolders.FirstOrDefault(contactFolder => IsFolderTypePublic(contactFolder.FolderType)) : contactFolders.FirstOrDefault(contactFolder => contactFolder.Id == contact.ContactFolder.Id);
            var publicFolders = contactFolders.Where(contactFolder => IsFolderTypePublic(contactFolder.FolderType)).ToList();
            var privateFolders = contactFolders.Where(contactFolder => contactFolder.FolderType == OneHubContactFolderType.Private).ToList();
            
            // A null folder falls back to the Public group.
            SelectedContactFolderGroup = selectedContactFolder?.FolderType == OneHubContactFolderType.Private ? OneHubContactFolderGroup.Private : OneHubContactFolderGroup.Public;
            SelectedContactFolder = selectedContactFolder;
            Contact = contact;
            // IsContact is false only for a Dialup folder; a null folder gives true.
            IsContact = selectedContactFolder?.FolderType != OneHubContactFolderType.Dialup;
            AddressBookTagGroups = new List<OneHubContactFolderGroup>();

            // Only groups with at least one folder are offered; for example, if every folder is
            // Global, the list is just [Public].
            if (publicFolders.Count != 0)
            {
                AddressBookTagGroups.Add(OneHubContactFolderGroup.Public);
            }

            if (privateFolders.Count != 0)
            {
                AddressBookTagGroups.Add(OneHubContactFolderGroup.Private);
            }
            
            Anchors = GenerateAnchors();

            // Switch drops the previous group's change set, so only the latest group's folders
            // flow through. Publish().RefCount() shares one upstream subscription between the
            // binding and the auto-selection below.
            var search = this
                .WhenAnyValue(x => x.SelectedContactFolderGroup)
                .Select(group =>
                {
                    // Any group type other than Public or Private shows every folder, including
                    // Dialup folders, which belong to neither list.
                    return group.Type switch
                    {
                        OneHubContactFolderGroupType.Public => publicFolders.AsObservableChangeSet(),
                        OneHubContactFolderGroupType.Private => privateFolders.AsObservableChangeSet(),
                        _ => contactFolders.AsObservableChangeSet(),
                    };
                })
                .Switch()
                .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
                .Publish()
                .RefCount();
            
            search
                .Bind(out _contactFolders)
                .Subscribe()
                .DisposeWith(_cleanUp);

            // Every emission sets SelectedContactFolder to the first folder of the shown list,
            // including the first emission for the initial group. When the list is empty,
            // WhereNotNull keeps the previous selection.
            search
                .ToCollection()
                .Select(list => list.FirstOrDefault())
                .WhereNotNull()
                .Subscribe(folder => SelectedContactFolder = folder)
                .DisposeWith(_cleanUp);

            // Submit is enabled only while the contact reports no errors, and is re-evaluated as
            // HasErrors changes.
            var canSubmit = this
                .WhenAnyValue(x => x.Contact.HasErrors, hasErrors => !hasErrors);
            
            SubmitAsyncCommand = ReactiveCommand.CreateFromTask(SubmitAsync, canSubmit);
        }
    }

    /// <summary>
    /// Returns null when there are no folders, when there is no scheme, or after any exception,
    /// which is logged. Otherwise it returns a new-contact dialog with no owning card.
    /// </summary>
    public static async Task<AddressBookEditCardViewModel?> Instance(string name, string number, bool useCallerIdSource = false, IOneHubContactService? oneHubContactService = null, IPhoneNumberConverterService? phoneNumberConverterService = null)
    {
        oneHubContactService ??= Locator.Current.GetService<IOneHubContactService>();
        phoneNumberConverterService ??= Locator.Current.GetService<IPhoneNumberConverterService>();
        try
        {
            var contactFolders = await oneHubContactService.GetFoldersAsync();
            if (contactFolders.Count == 0)
            {
                return null;
            }

            // Numbers taken from caller ID are cleaned as CallerId; all others are cleaned as User
            // input.
            var numberSource = useCallerIdSource ? PhoneNumberSource.CallerId : PhoneNumberSource.User;
            var cleanedNumber = phoneNumberConverterService.CleanAndFixDialString(number, numberSource);
            
            var contactScheme = await oneHubContactService.GetSchemeAsync();
            if (contactScheme == null)
            {
                return null;
            }
            
            // The name and cleaned number are written into the scheme's blocks before the contact
            // is built from them.
            ContactUtils.AddNameToBlock(contactScheme.DetailBlocks, name);
            ContactUtils.AddPhoneNumberToBlock(contactScheme.DetailBlocks, cleanedNumber);
            var contact = new OneHubContact(contactScheme.DetailBlocks);
            
            return new AddressBookEditCardViewModel(null, contact, contactFolders, true, oneHubContactService);
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }

        return null;
    }

    /// <summary>
    /// Shows a message and returns false when no folder is chosen or the service reports failure.
    /// The base submit runs only after a successful save.
    /// </summary>
    protected override async Task<bool> SubmitAsyncEx()
    {
        if (SelectedContactFolder == null)
        {
            _dialogService.ShowMessage(string.Empty, LocalizationResource.AddressBookFailedCreateContact);
            return false;
        }

        // Set before the service call so that an update carries the chosen folder.
        Contact.ContactFolder = SelectedContactFolder;

        bool success;
        if (_isNewContact)
        {
            // Create sends a list of the contact's blocks plus the folder Id; update sends the
            // whole contact.
            success = await _contactService.CreateContactAsync(Contact.ContactBlocks.ToList(), SelectedContactFolder.Id);
        }
        else
        {
            success = await _contactService.UpdateContactAsync(Contact);
        }

        if (!success)
        {
            var errorMessage = _isNewContact 
                ? LocalizationResource.AddressBookFailedCreateContact 
                : LocalizationResource.AddressBookFailedUpdateContact;
            
            _dialogService.ShowMessage(string.Empty, errorMessage);
            return false;
        }
        
        if (!_isNewContact)
        {
            // Only existing contacts have a card to reload.
            await RefreshDetails();
        }

        return await base.SubmitAsyncEx();
    }

    /// <summary>
    /// Cancelling an existing contact replaces the card's contact with the service's copy.
    /// </summary>
    protected override async Task<bool> CancelAsyncEx()
    {
        if (!_isNewContact)
        {
            await RefreshDetails();
        }
        return true;
    }

    /// <summary>
    /// Closing does the same reload as cancelling.
    /// </summary>
    protected override async Task<bool> CloseAsyncEx()
    {
        if (!_isNewContact)
        {
            await RefreshDetails();
        }
        return true;
    }

    /// <summary>
    /// The first anchor is the tag chooser, followed by one anchor per contact block, in order.
    /// Each label is the localized resource whose key has '.' replaced by '_', so "Contact.Name"
    /// looks up "Contact_Name". When the lookup is empty or null, the block's Name is used instead.
    /// </summary>
    private List<AnchorViewModel> GenerateAnchors()
    {
        var anchors = new List<AnchorViewModel>
        {
            new AnchorViewModel(LocalizationResource.AddressBookChooseTagTitle, null!)
        };
 
        anchors.AddRange(Contact.ContactBlocks.Select(addressBookEntryBlock =>
        {
            var localization = LocalizationResource.ResourceManager.GetString(addressBookEntryBlock.ResourceKey.Replace('.', '_'), LocalizationResource.Culture);
            return new AnchorViewModel(string.IsNullOrEmpty(localization) ? addressBookEntryBlock.Name : localization, null!);
        }));

        return anchors;
    }

    private async Task RefreshDetails()
    {
        if (_addressBookCard == null)
        {
            return;
        }
        
        // Flags the card as edited before its contact is replaced by a fresh copy fetched by Id.
        _addressBookCard.WasEdited = true;
        _addressBookCard.Contact = await _contactService.GetContactAsync(Contact.Id);
    }

    /// <summary>
    /// Global, System and Linked count as public; Private, Dialup and any other type do not.
    /// </summary>
    private bool IsFolderTypePublic(OneHubContactFolderType contactFolderType)
    {
        return contactFolderType switch
        {
            OneHubContactFolderType.Global => true,
            OneHubContactFolderType.System => true,
            OneHubContactFolderType.Linked => true,
            _ => false
        };
    }

    /// <summary>
    /// Runs its cleanup once. The subscriptions, the command and the contact are disposed only when
    /// disposing is true, while the base is always called.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp?.Dispose();
                SubmitAsyncCommand?.Dispose();
                Contact?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
