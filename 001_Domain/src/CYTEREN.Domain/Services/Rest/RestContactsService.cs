/*
 * Wraps the generated contacts REST client so that callers work with domain address book types
 * instead of the API model. Searches return either light summaries, built from the server's
 * summary and phone-number block schemas, or fully resolved contacts, which need one extra detail
 * request per hit. Loading details copies the API blocks into domain blocks and then derives
 * phone, fax and e-mail lists and defaults from them. Saving goes the other way and rebuilds an
 * API contact from those blocks. New entries are built from the server scheme's detail blocks,
 * with a folder tag preselected and the name and number filled in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Models.Uci.AddressBook;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Rest.Interfaces;
using CYTEREN.Localization;
using Attribute = IO.Swagger.Model.Attribute;

namespace CYTEREN.Domain.Services.Rest;

using Contact = IO.Swagger.Model.Contact;

/// <summary>
/// No fields are declared here; every method reads Api at call time, so results depend on whether
/// the base class holds an API instance at that moment.
/// </summary>
public class RestContactsService : RestService<ContactsApi>, IRestContactsService
{
    /// <summary>
    /// Both dependencies are optional and are handed to the base class unchanged.
    /// </summary>
    public RestContactsService(IRestLoginService restLoginService = null, IEventService eventService = null) : base(
        restLoginService, eventService)
    {
    }

    /// <summary>
    /// Nothing has to be set up on connect, because every method below fetches what it needs on
    /// each call.
    /// </summary>
    protected override void OnRestApiConnected()
    {
    }

    /// <summary>
    /// Nothing is cached here, so there is nothing to drop on disconnect.
    /// </summary>
    protected override void OnRestApiDisconnected()
    {
    }

    /// <summary>
    ///     Sucht nach Kontakten im Adressbuch.
    ///     Es werden die Attributnamen (Vorname, Nachname, Firma) und die Telefonnummern (intern, extern) aus den Kontakten
    ///     zurückgegeben.
    ///     Es werden nur Kontakte aus bestimmten Bereichen des Adressbuchs gefunden.
    /// </summary>
    /// <param name="tagId">
    ///     Die ID eines Adressbucheintrags.
    ///     <para>Es werden nur Kontakte zurückgegeben, die zu diesem Adressbucheintrag gehören.</para>
    ///     <para>Wenn tagId leer ist, werden Kontakte aus allen Adressbucheinträgen zurückgegeben.</para>
    /// </param>
    /// <param name="searchTerm">
    ///     Ein Filter, der auf Vor- und Nachname von Kontakten angewendet wird.
    ///     <para>Es werden nur Kontakte zurückgegeben, die zu diesem Filterbegriff passen.</para>
    ///     <para>Wenn searchTerm leer ist, werden Kontakte ohne Filterung zurückgegeben.</para>
    /// </param>
    /// <param name="page">Die Nummer der Seite, die zurückgegeben werden soll.</param>
    /// <param name="pageSize">Die Anzahl der angeforderten Kontakte pro Seite.</param>
    /// <param name="sortBy">Die Spalte, nach der die Ergebnisse sortiert sind; ist sortBy leer, so übernimmt der Server "familyname"</param>
    /// <param name="ascending">true, wenn aufsteigend sortiert werden soll; false für eine absteigende Sortierung</param>
    /// <returns>Liste mit Kontakten oder leere Liste</returns>
    public async Task<List<AddressBookEntrySummary>> SearchAddressBookEntrySummariesAsync(string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            var addressBookEntries = new List<AddressBookEntrySummary>();

            // Without an API instance the search yields an empty list, not null, so callers can
            // iterate the result without a check.
            if (Api == null)
            {
                return addressBookEntries;
            }

            // Both stay null unless given, so an unset filter is sent as null rather than as an
            // empty list or an empty string.
            List<string> tagIds = null;
            string      searchTermTrimmed = null;

            // Wenn TagId angegeben wurde
            if (!string.IsNullOrEmpty(tagId))
            {
                // A single tagId becomes a one-element list because the client takes a list of tag
                // IDs.
                tagIds = new List<string>
                {
                    tagId
                };
            }

            // Bei leerem Filterbegriff werden alle Kontakte zurückgegeben
            if (!string.IsNullOrEmpty(searchTerm))
            {
                // Only the value sent to the server is trimmed; the log line below still shows the
                // raw term.
                searchTermTrimmed = searchTerm.Trim();
            }
            
            Logger.Debug("Tag ID: " + tagId + ", search term: " + searchTerm);

            // The first argument is always an empty string here. The bool is turned into the "ASC"
            // or "DESC" string, and sortBy is passed through even when it is empty.
            var contactList = await Api.GetContactListAsync(string.Empty,
                                                            tagIds,
                                                            searchTermTrimmed,
                                                            page,
                                                            pageSize,
                                                            sortBy,
                                                            ascending ? "ASC" : "DESC");

            if (contactList == null)
            {
                return addressBookEntries;
            }

            // The schemas are read once per page, not once per contact. Their attribute order
            // matters, because each contact's SummaryValues are looked up by an attribute's
            // position in this list.
            var summaryBlockAttributes       = GetBlockAttributes(contactList.SummaryBlockSchema);
            var phoneNumbersBlockAttributes  = GetBlockAttributes(contactList.PhoneNumbersBlockSchema);
            
            // Each summary contact becomes one AddressBookEntrySummary in server order; no contact
            // is dropped, even one that ends up with an empty display name.
            foreach (var contact in contactList.Contacts!)
            {
                addressBookEntries.Add(CreateAddressBookEntrySummary(contact,
                                                                     summaryBlockAttributes,
                                                                     phoneNumbersBlockAttributes));
            }

            return addressBookEntries;
        });
    }

    public async Task<List<AddressBookTag>> GetAddressBookTagsAsync()
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            // Returns an empty tag list, not null, when no API is available.
            if (Api == null)
            {
                return new List<AddressBookTag>();
            }

            // Fetches the tags in one request with the fixed arguments 0 and 999; the other
            // arguments are left null.
            var tags = await Api.GetTagListAsync(null, 0, 999, null, null);

            // Aliases are replaced by localized labels during conversion; see ConvertTagList.
            return ConvertTagList(tags);
        });
    }

    /// <summary>
    /// Public entry point; it always sorts ascending through the private overload.
    /// </summary>
    public async Task<List<ResolvedContact>> SearchAddressBookEntriesWithDetailsAsync(string        searchTerm, int page, int pageSize,
                                                                                       List<string>? tagIds = null)
    {
        return await SearchAddressBookEntriesWithDetailsAsync(searchTerm, page, pageSize, true, tagIds);
    }
    /// <summary>
    ///     Sucht nach Kontakten im Adressbuch.
    /// </summary>
    /// <param name="searchTerm">
    ///     Ein Filter, der auf Name, Nachname, Firma, Telefonnummer und E-Mail-Adresse von Kontakten angewendet wird.
    ///     <para>Es werden nur Kontakte zurückgegeben, die zu diesem Filterbegriff passen.</para>
    ///     <para>Wenn searchTerm leer ist, werden Kontakte ohne Filterung zurückgegeben.</para>
    /// </param>
    /// <param name="page">Die Nummer der Seite, die zurückgegeben werden soll.</param>
    /// <param name="pageSize">Die Anzahl der angeforderten Kontakte pro Seite.</param>
    /// <param name="ascending">true, wenn aufsteigend sortiert werden soll; false für eine absteigende Sortierung</param>
    /// <param name="tagIds">Liste von Adressbucheinträgen als Filter.</param>
    /// <returns>Liste mit aufgelösten Kontakten oder leere Liste</returns>
    private async Task<List<ResolvedContact>> SearchAddressBookEntriesWithDetailsAsync(string        searchTerm, int page, int pageSize,
                                                                                       bool          ascending,
                                                                                       List<string>? tagIds = null)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            var   resolvedContacts   = new List<ResolvedContact>();
            // Same rule as the summary search: the term is trimmed, or sent as null when empty.
            var searchTermTrimmed = !string.IsNullOrEmpty(searchTerm) ? searchTerm.Trim() : null;
            
            ContactList? contactList = null;
            // The sort column is fixed to "familyname"; only the direction varies.
            contactList = await Api.GetContactListAsync(string.Empty, tagIds, searchTermTrimmed, page,
                                                        pageSize, "familyname",
                                                        ascending ? "ASC" : "DESC");
            
            if (contactList == null)
            {
                return resolvedContacts;
            }

            // For each hit the full contact is fetched with GetAddressBookEntryDetailsAsync, so a
            // page of N contacts costs N + 1 requests, run one after another.
            foreach (var contact in contactList.Contacts!)
            {
                var det = await GetAddressBookEntryDetailsAsync(contact.Id!, true);

                // Contacts whose details come back null or without blocks are left out, so the
                // result can be shorter than the page.
                if (det?.Blocks == null || det.Blocks.Count == 0)
                {
                    continue;
                }

                var resolvedContact = new ResolvedContact();

                // One set is shared by all four phone kinds, so a number stored as both office and
                // mobile is kept once, typed by whichever attribute comes first in block order.
                // Fax numbers and e-mail addresses are deduplicated separately.
                var phonenumbers = new HashSet<string?>();
                var faxnumbers   = new HashSet<string?>();
                var emails       = new HashSet<string?>();

                foreach (var block in det.Blocks)
                {
                    foreach (var attr in block.BlockAttributes)
                    {
                        // Empty values are skipped before the switch, so an empty NAME attribute
                        // never clears a name set earlier.
                        if (string.IsNullOrEmpty(attr.Value))
                        {
                            continue;
                        }

                        switch (attr.DisplayKey)
                        {
                            // Salutation and title are matched but not carried into
                            // ResolvedContact.
                            case Attribute.DisplayKeyEnum.SALUTATION:
                                break;

                            case Attribute.DisplayKeyEnum.TITLE:
                                break;

                            // If several blocks carry a non-empty NAME, the last one wins; the
                            // same goes for SURNAME and COMPANY.
                            case Attribute.DisplayKeyEnum.NAME:
                                resolvedContact.FirstName = attr.Value;
                                break;

                            case Attribute.DisplayKeyEnum.SURNAME:
                                resolvedContact.LastName = attr.Value;
                                break;

                            case Attribute.DisplayKeyEnum.COMPANY:
                                resolvedContact.Company = attr.Value;
                                break;

                            case Attribute.DisplayKeyEnum.FAXNUMBER:
                                // Inside the switch, continue moves on to the next attribute of
                                // the inner loop, skipping the duplicate.
                                if (faxnumbers.Contains(attr.Value))
                                {
                                    continue;
                                }

                                // The null-forgiving operator is backed by the empty check above,
                                // which already excluded null.
                                resolvedContact.FaxNumbers.Add(new UciPhoneNumber
                                {
                                    Number     = attr.Value!,
                                    NumberType = UciPhoneNumberType.PhoneNumberFax
                                });
                                faxnumbers.Add(attr.Value);

                                break;

                            case Attribute.DisplayKeyEnum.EMAIL:
                                if (emails.Contains(attr.Value))
                                {
                                    continue;
                                }

                                // E-mail addresses are kept as plain strings, in the order they
                                // first appear.
                                resolvedContact.EMailAddresses.Add(attr.Value);
                                emails.Add(attr.Value);

                                break;

                            case Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER:
                                if (phonenumbers.Contains(attr.Value))
                                {
                                    continue;
                                }

                                resolvedContact.PhoneNumbers.Add(new UciPhoneNumber
                                {
                                    Number     = attr.Value!,
                                    NumberType = UciPhoneNumberType.PhoneNumberHome
                                });
                                phonenumbers.Add(attr.Value);

                                break;

                            case Attribute.DisplayKeyEnum.OFFICEPHONENUMBER:
                                if (phonenumbers.Contains(attr.Value))
                                {
                                    continue;
                                }

                                resolvedContact.PhoneNumbers.Add(new UciPhoneNumber
                                {
                                    Number     = attr.Value!,
                                    NumberType = UciPhoneNumberType.PhoneNumberOffice
                                });
                                phonenumbers.Add(attr.Value);

                                break;

                            case Attribute.DisplayKeyEnum.MOBILEPHONENUMBER:
                                if (phonenumbers.Contains(attr.Value))
                                {
                                    continue;
                                }

                                resolvedContact.PhoneNumbers.Add(new UciPhoneNumber
                                {
                                    Number     = attr.Value!,
                                    NumberType = UciPhoneNumberType.PhoneNumberMobile
                                });
                                phonenumbers.Add(attr.Value);

                                break;

                            case Attribute.DisplayKeyEnum.PHONENUMBER:
                                // PHONENUMBER maps to the "other" type. It tests the set with a
                                // negated condition instead of continue, with the same effect.
                                if (!phonenumbers.Contains(attr.Value))
                                {
                                    resolvedContact.PhoneNumbers.Add(new UciPhoneNumber
                                    {
                                        Number     = attr.Value!,
                                        NumberType = UciPhoneNumberType.PhoneNumberOther
                                    });
                                    phonenumbers.Add(attr.Value);
                                }

                                break;

                            // Messenger, birthday, note, job title and any unknown key are
                            // dropped.
                            case Attribute.DisplayKeyEnum.MESSENGER:
                                break;

                            case Attribute.DisplayKeyEnum.BIRTHDAY:
                                break;

                            case Attribute.DisplayKeyEnum.NOTE:
                                break;

                            case Attribute.DisplayKeyEnum.JOBTITLE:
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Contacts are added in server order, minus the skipped ones.
                resolvedContacts.Add(resolvedContact);
            }

            return resolvedContacts;
        });
    }

    public async Task<AddressBookEntryDetails> GetAddressBookEntryDetailsAsync(string contactId, bool isExistingContact)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            // The details object is created up front, so a missing contact still yields an object
            // holding only the requested ID and the isExistingContact flag.
            var   addressBookEntryDetails = new AddressBookEntryDetails(contactId, isExistingContact);

            var contact = await Api.GetContactAsync(contactId);

            if (contact != null)
            {
                // Editable is only overwritten when the server sends a value; otherwise the
                // constructor's value stays.
                if (contact.Editable.HasValue)
                {
                    addressBookEntryDetails.Editable = contact.Editable.Value;
                }

                if (!string.IsNullOrEmpty(contact.JabberId))
                {
                    addressBookEntryDetails.JabberId = contact.JabberId;
                }

                // A missing account ID becomes 0.
                addressBookEntryDetails.AccountId = contact.AccountId ?? 0;
                
                // ConvertTagList returns an empty list for null tags, so Tags is never null after
                // this line.
                addressBookEntryDetails.Tags = ConvertTagList(contact.Tags);
                
                if (contact.Blocks != null)
                {
                    // Each API block is wrapped in an AddressBookEntryBlock before classification.
                    contact.Blocks.ForEach(block => { addressBookEntryDetails.Blocks.Add(new AddressBookEntryBlock(block)); });

                    // The order matters: ClassifyBlocks fills PhoneNumbers and EmailAddresses,
                    // which the two default setters then read. Without blocks none of the three
                    // runs, and the lists and defaults keep their initial values.
                    ClassifyBlocks(addressBookEntryDetails.Blocks, ref addressBookEntryDetails);

                    SetDefaultPhoneNumber(ref addressBookEntryDetails);

                    SetDefaultEmailAddress(ref addressBookEntryDetails);
                }
            }

            return addressBookEntryDetails;
        });
    }

    public async Task<bool> CreateOrUpdateAddressBookEntryDetailsAsync(AddressBookEntryDetails addressBookEntryDetails, bool createNewContact)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            // The API contact is rebuilt from scratch on every save. Only ID, Editable, tags and
            // blocks are set, so JabberId and AccountId on the details object are not sent.
            var contact = new Contact
                              {
                                  Id       = addressBookEntryDetails.Id,
                                  Editable = addressBookEntryDetails.Editable,
                                  Tags     = new List<Tag>(),
                                  Blocks   = new List<Block>()
                              };

            if (addressBookEntryDetails.Tags != null)
            {
                // Each domain tag is copied field by field into a new API Tag.
                foreach (AddressBookTag tag in addressBookEntryDetails.Tags)
                {
                    var apiTag = new Tag
                                 {
                                     Id = tag.Id,
                                     Name = tag.Name,
                                     Owner = tag.Owner,
                                     Alias = tag.Alias
                                 };

                    contact.Tags.Add(apiTag);
                    Logger.Trace($"Tag: {apiTag.Id}, {apiTag.Name}, {apiTag.Alias}");
                }
            }

            if (addressBookEntryDetails.Blocks != null)
            {
                foreach (AddressBookEntryBlock block in addressBookEntryDetails.Blocks)
                {
                    // Each block keeps its name. Its attributes are copied with name, display key,
                    // localized display name and value, in their current order.
                    var apiBlock = new Block
                                   {
                                       Name       = block.BlockName,
                                       Attributes = new List<Attribute>()
                                   };

                    Logger.Trace($"Block: {apiBlock.Name}");

                    foreach (var attr in block.BlockAttributes)
                    {
                        var apiAttribute = new Attribute
                                           {
                                               Name            = attr.Name,
                                               DisplayKey      = attr.DisplayKey,
                                               I18nDisplayName = attr.I18nDisplayName,
                                               Value           = attr.Value
                                           };

                        // Trace output includes each attribute's value.
                        Logger.Trace($"Atribute: {apiAttribute.Name} = {apiAttribute.Value}, {apiAttribute.DisplayKey}, {apiAttribute.I18nDisplayName}");

                        if (attr.AdditionalValues != null)
                        {
                            // Hinweis: Die Dictionary-Klasse ist eine Referenztype und somit kann man diese nicht einfach kopieren; daher wird hier
                            // eine neue Instanz der Dictionary-Klasse angelegt und die Schlüsselwerte werden in die neue Instanz kopiert
                            apiAttribute.AdditionalValues = new Dictionary<string, string>(attr.AdditionalValues);
                        }

                        apiBlock.Attributes.Add(apiAttribute);
                    }

                    contact.Blocks.Add(apiBlock);
                }
            }

            // createNewContact chooses POST for a new contact, or PUT addressed by the contact ID
            // for an update.
            if (createNewContact)
            {
                // Create a new contact
                await Api.PostContactAsync(contact);
            }
            else
            {
                // Update an existing contact
                await Api.PutContactAsync(contact.Id, contact);
            }

            // True is returned whenever the call completes; the response is not examined.
            return true;
        });
    }

    public async Task<AddressBookEntryDetails> CreateAddressBookEntryConstructAsync(string name, string phoneNumber, string tagId,
                                                                                    bool searchForExistingContact)
    {
        var contactId = string.Empty;

        // The name is split before the request wrapper runs; see SplitName for how names with
        // several words are divided.
        SplitName(name, out var firstName, out var lastName);

        return await ExecuteApiRequestAsync(async () =>
        {
            if (Api == null)
            {
                return null;
            }

            // With searching enabled and a phone number given, an existing contact is returned as
            // it is when exactly one summary matches. Otherwise a new construct is built.
            if (searchForExistingContact && !string.IsNullOrEmpty(phoneNumber))
            {
                var addressBookEntryDetails = await SearchForExistingContactAsync(phoneNumber);

                if (addressBookEntryDetails != null)
                {
                    return addressBookEntryDetails;
                }
            }

            // contactId is still empty at this point, so the new entry always gets a freshly
            // generated GUID as its ID.
            if (string.IsNullOrEmpty(contactId))
            {
                contactId = Guid.NewGuid().ToString();
            }

            // false marks the entry as not yet existing on the server.
            var addressBookEntryConstruct = new AddressBookEntryDetails(contactId, false);

            Logger.Trace($"ID: {contactId}");

            // This nested call runs through ExecuteApiRequestAsync again.
            var tags = await GetAddressBookTagsAsync();

            if (tags != null)
            {
                // Tag selection falls through four rules in order: the requested ID, a tag named
                // exactly "folder/all", the first tag whose name starts with "folder/private", and
                // finally the first tag not named "folder/users". Example: with no tagId and the
                // tags "folder/users" and "folder/private/x", the third rule picks
                // "folder/private/x".
                AddressBookTag? preselectedTag = null;

                // Wenn TagId angegeben wurde
                if (!string.IsNullOrEmpty(tagId))
                {
                    // Only the first match is used; the break stops after it.
                    foreach (var tag in tags.Where(candidate => tagId == candidate.Id))
                    {
                        preselectedTag = tag;

                        Logger.Trace($"Use requested tag: {tag.Id}, {tag.Name}, {tag.Alias}");
                        break;
                    }
                }

                if (preselectedTag == null)
                {
                    foreach (var tag in tags.Where(candidate => candidate.Name == "folder/all"))
                    {
                        preselectedTag = tag;

                        Logger.Trace($"Use 'all' tag: {tag.Id}, {tag.Name}, {tag.Alias}");
                        break;
                    }
                }

                if (preselectedTag == null)
                {
                    // IndexOf equal to 0 means the name starts with "folder/private". This IndexOf
                    // overload compares culture-sensitively.
                    foreach (var tag in tags.Where(candidate => candidate.Name.IndexOf("folder/private") == 0))
                    {
                        preselectedTag = tag;

                        Logger.Trace($"Use users private tag: {tag.Id}, {tag.Name}, {tag.Alias}");
                        break;
                    }
                }

                if (preselectedTag == null)
                {
                    foreach (var tag in tags.Where(candidate => candidate.Name != "folder/users"))
                    {
                        preselectedTag = tag;

                        Logger.Trace($"Use first available tag: {tag.Id}, {tag.Name}, {tag.Alias}");
                        break;
                    }
                }

                if (preselectedTag != null)
                {
                    // The preselected tag is a nullable value type, hence .Value; a new tag is
                    // built from its fields.
                    addressBookEntryConstruct.Tags.Add(new AddressBookTag()
                                                       {
                                                           Id = preselectedTag.Value.Id,
                                                           Name = preselectedTag.Value.Name,
                                                           Owner = preselectedTag.Value.Owner,
                                                           Alias = preselectedTag.Value.Alias
                                                       });
                }
                else
                {
                    // The construct is still returned, without any tag.
                    Logger.Warn("Could not preselect any tag.");
                }
            }

            // The scheme's detail blocks are the template for a new entry.
            var contactsScheme = await Api.GetSchemeAsync(null);

            if (contactsScheme?.DetailBlocks != null)
            {
                foreach (var block in contactsScheme.DetailBlocks)
                {
                    // Die Blöcke werden oft von anderen modifiziert. Daher ist vorher eine Kopie notwendig
                    addressBookEntryConstruct.Blocks.Add(new AddressBookEntryBlock(block));
                }

                // IsNew is set only when the scheme has detail blocks; without them the construct
                // comes back without blocks, name or number.
                addressBookEntryConstruct.IsNew = true;

                // The name parts go into the first NAME and SURNAME attributes found across the
                // blocks.
                if (!string.IsNullOrEmpty(firstName))
                {
                    Logger.Trace("Set first name: " + firstName);
                    SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.NAME, firstName);
                }

                if (!string.IsNullOrEmpty(lastName))
                {
                    Logger.Trace("Set last name: " + lastName);
                    SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.SURNAME, lastName);
                }

                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    Logger.Trace("Set phone number: " + phoneNumber);

                    Logger.Trace("Try PHONE_NUMBER");
                    // The number is written to the first kind of phone attribute the scheme
                    // offers, tried in the order general, office, private, mobile; only one
                    // attribute receives it. If no phone attribute exists, the number is dropped
                    // with only trace output.
                    if (!SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.PHONENUMBER, phoneNumber))
                    {
                        Logger.Trace("PHONE_NUMBER attribute not found");

                        Logger.Trace("Try OFFICE_PHONE_NUMBER");
                        if (!SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.OFFICEPHONENUMBER, phoneNumber))
                        {
                            Logger.Trace("OFFICE_PHONE_NUMBER not found");

                            Logger.Trace("Try PRIVATE_PHONE_NUMBER");
                            if (!SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER, phoneNumber))
                            {
                                Logger.Trace("PRIVATE_PHONE_NUMBER not found");

                                Logger.Trace("Try MOBILE_PHONE_NUMBER");
                                if (!SetValue(addressBookEntryConstruct.Blocks, Attribute.DisplayKeyEnum.MOBILEPHONENUMBER, phoneNumber))
                                {
                                    Logger.Trace("MOBILE_PHONE_NUMBER not found");
                                }
                            }
                        }
                    }
                }
            }

            return addressBookEntryConstruct;
        });
    }

    public async Task<ApiException> DeleteContactsAsync(List<string> contactIds)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            // A null result means either that there is no API or that every deletion succeeded.
            if (Api == null)
            {
                return null;
            }

            // Deletions run one by one. At the first failure the loop stops: contacts deleted
            // before it stay deleted, and later IDs are not attempted.
            foreach (var contactId in contactIds)
            {
                try
                {
                    await Api.DeleteContactAsync(contactId);
                }
                catch (ApiException ex)
                {
                    // A 401 is rethrown and leaves this method as an exception, while any other
                    // ApiException is returned as the result. Exceptions of other types are not
                    // caught here.
                    if (ex.ErrorCode == 401)
                    {
                        throw;
                    }

                    return ex;
                }
            }

            return null;
        });
    }

    public async Task<string> GetAddressBookSortByPropertyAsync(global::CYTEREN.Domain.Services.Contact.Models.SortByProperty sortByProperty)
    {
        return await ExecuteApiRequestAsync(async () =>
        {
            if (Api == null)
            {
                // With no API the result is null, whereas a scheme without summary attributes
                // gives an empty string.
                return null;
            }

            // FirstName and Company map to their display keys; any other value falls back to
            // SURNAME.
            var displayName = sortByProperty switch
                              {
                                  global::CYTEREN.Domain.Services.Contact.Models.SortByProperty.FirstName => Attribute.DisplayKeyEnum.NAME,
                                  global::CYTEREN.Domain.Services.Contact.Models.SortByProperty.Company => Attribute.DisplayKeyEnum.COMPANY,
                                  _ => Attribute.DisplayKeyEnum.SURNAME
                              };

            // The server scheme is fetched on every call to find the column name.
            var contactsScheme = await Api.GetSchemeAsync(null);

            var attributes = contactsScheme?.SummaryBlock?.Attributes;

            if (attributes == null)
            {
                return string.Empty;
            }

            // The first summary attribute with the wanted display key supplies the server's column
            // name; for the default case that is the name of the SURNAME attribute.
            foreach (var attribute in attributes.Where(attribute => attribute.DisplayKey == displayName))
            {
                return attribute.Name;
            }

            // If no attribute has that key, the first summary attribute's name is used, and a null
            // name becomes an empty string.
            return attributes.First().Name ?? string.Empty;
        });
    }

    /// <summary>
    /// Used for both the summary and the phone-number block schemas; a null block or a null
    /// attribute list yields an empty list.
    /// </summary>
    private static List<AddressBookAttribute> GetBlockAttributes(Block summaryBlock)
    {
        var blockAttributes = new List<AddressBookAttribute>();

        var attributes = summaryBlock?.Attributes;

        if (attributes == null)
        {
            return blockAttributes;
        }

        // The order is kept, which SetAddressBookEntrySummary relies on for its index lookups.
        blockAttributes.AddRange(attributes.Select(summaryBlockAttribute => new AddressBookAttribute(summaryBlockAttribute)));

        return blockAttributes;
    }

    private static AddressBookEntrySummary CreateAddressBookEntrySummary(ContactSummary contact,
                                                                         List<AddressBookAttribute> summaryBlockAttributes,
                                                                         List<AddressBookAttribute> phoneNumbersBlockAttributes)
    {
        // Only the ID is set here; the helpers fill the rest through the ref parameter.
        var addressBookEntrySummary = new AddressBookEntrySummary { Id = contact.Id };

        SetAddressBookEntrySummary(contact, summaryBlockAttributes, ref addressBookEntrySummary);

        SetAddressBookEntryPhoneNumbers(contact, phoneNumbersBlockAttributes, ref addressBookEntrySummary);

        // INTERNAL_NUMBER and EXTERNAL_NUMBER are copied to their own fields only when the contact
        // has any additional values.
        if (contact.AdditionalValues.Count > 0)
        {
            ExtractAdditionalValues(contact.AdditionalValues, ref addressBookEntrySummary);
        }

        return addressBookEntrySummary;
    }

    /// <summary>
    /// Finds the positions of the NAME, SURNAME and COMPANY attributes in the summary schema and
    /// reads the contact's SummaryValues at those same positions.
    /// </summary>
    private static void SetAddressBookEntrySummary(ContactSummary contactSummary, List<AddressBookAttribute> addressBookAttributes,
                                                   ref AddressBookEntrySummary addressBookEntrySummary)
    {
        var displayName   = string.Empty;
        var firstName   = string.Empty;
        var lastName    = string.Empty;
        var company     = string.Empty;
        var firstNameIndex      = -1;
        var lastNameIndex       = -1;
        var companyIndex        = -1;

        // Without schema attributes, and likewise without a contact, the summary keeps its
        // existing field values.
        if (addressBookAttributes.Count == 0)
        {
            return;
        }

        // If a key appears more than once in the schema, the last position wins.
        var i = 0;
        foreach (var addressBookAttribute in addressBookAttributes)
        {
            if (addressBookAttribute.DisplayKey == Attribute.DisplayKeyEnum.NAME)
            {
                firstNameIndex = i;
            }
            else if (addressBookAttribute.DisplayKey == Attribute.DisplayKeyEnum.SURNAME)
            {
                lastNameIndex = i;
            }
            else if (addressBookAttribute.DisplayKey == Attribute.DisplayKeyEnum.COMPANY)
            {
                companyIndex = i;
            }

            i++;
        }

        if (contactSummary == null)
        {
            return;
        }

        if (firstNameIndex != -1)
        {
            // The index comes from the schema, so SummaryValues must be at least as long as the
            // schema's attribute list.
            firstName = contactSummary.SummaryValues[firstNameIndex];
        }

        if (lastNameIndex != -1)
        {
            lastName = contactSummary.SummaryValues[lastNameIndex];
        }

        if (companyIndex != -1)
        {
            company = contactSummary.SummaryValues[companyIndex];
        }

        // With both names the display name is "last, first"; otherwise it is whichever name
        // exists. The company is appended in parentheses, or used alone when there is no name.
        // Example: first "A", last "B" and company "C" give "B, A (C)"; company "C" alone gives
        // "C".
        if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
        {
            displayName = lastName + ", " + firstName;
        }
        else if (!string.IsNullOrEmpty(firstName))
        {
            displayName = firstName;
        }
        else if (!string.IsNullOrEmpty(lastName))
        {
            displayName = lastName;
        }

        if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(company))
        {
            displayName = displayName + " (" + company + ")";
        }
        else if (string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(company))
        {
            displayName = company;
        }

        // All four fields are written even when empty, replacing earlier values.
        addressBookEntrySummary.DisplayName = displayName;
        addressBookEntrySummary.FirstName   = firstName;
        addressBookEntrySummary.LastName    = lastName;
        addressBookEntrySummary.Company     = company;
    }

    /// <summary>
    /// Counts the configured numbers and picks a primary one, preferring the internal number, then
    /// the external number, then the first non-empty phone-number value.
    /// </summary>
    private static void SetAddressBookEntryPhoneNumbers(ContactSummary contactSummary, List<AddressBookAttribute> phoneNumbersBlockAttributes,
                                                        ref AddressBookEntrySummary addressBookEntrySummary)
    {
        var count  = 0;
        var primaryPhoneNumber = string.Empty;

        if (contactSummary.AdditionalValues != null)
        {
            // A present key is counted even if its value is empty, and an empty internal number
            // leaves the primary open for the next candidate.
            if (contactSummary.AdditionalValues.TryGetValue("INTERNAL_NUMBER", out var internalNumber))
            {
                count++;

                if (string.IsNullOrEmpty(primaryPhoneNumber))
                {
                    primaryPhoneNumber = internalNumber;
                }
            }

            if (contactSummary.AdditionalValues.TryGetValue("EXTERNAL_NUMBER", out var externalNumber))
            {
                count++;

                if (string.IsNullOrEmpty(primaryPhoneNumber))
                {
                    primaryPhoneNumber = externalNumber;
                }
            }
        }

        // Duplicates in PhoneNumberValues are counted each time, while PhoneNumbers below is
        // distinct. Example: internal "100" and the phone values "", "200", "200" give count 3,
        // primary "100" and PhoneNumbers ["200"].
        foreach (var phoneNumber in contactSummary.PhoneNumberValues)
        {
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                count++;

                if (string.IsNullOrEmpty(primaryPhoneNumber))
                {
                    primaryPhoneNumber = phoneNumber;
                }
            }
        }

        addressBookEntrySummary.CountConfiguredPhoneNumbers = count;
        addressBookEntrySummary.PrimaryPhoneNumber          = primaryPhoneNumber;
        // PhoneNumbers holds only values from the phone-number block; the internal and external
        // numbers are not in it.
        addressBookEntrySummary.PhoneNumbers                = contactSummary.PhoneNumberValues.Where(value => !string.IsNullOrEmpty(value)).Distinct().ToList();
    }

    /// <summary>
    /// Copies the two keys into their own fields; an absent key leaves its field unchanged.
    /// </summary>
    private static void ExtractAdditionalValues(IReadOnlyDictionary<string, string> contactAdditionalValues,
                                                ref AddressBookEntrySummary            addressBookEntrySummary)
    {
        if (contactAdditionalValues.TryGetValue("INTERNAL_NUMBER", out string? internalNumber))
        {
            addressBookEntrySummary.InternalNumber = internalNumber;
        }

        if (contactAdditionalValues.TryGetValue("EXTERNAL_NUMBER", out string? externalNumber))
        {
            addressBookEntrySummary.ExternalNumber = externalNumber;
        }
    }

    /// <summary>
    /// Builds a new list of domain tags with display aliases; an alias that matches no rule is
    /// copied unchanged.
    /// </summary>
    private static List<AddressBookTag> ConvertTagList(List<Tag> tags)
    {
        var addressBookTags = new List<AddressBookTag>();

        if (tags == null)
        {
            return addressBookTags;
        }

        // A tag whose alias already equals the localized all-folders label is shown with the
        // all-public label instead.
        var allFolders = LocalizationResource.AddressBookTabPageAllFolders;

        for (var i = 0; i < tags.Count; i++)
        {
            var tag = tags[i];

            if (tag.Alias == allFolders)
            {
                tag.Alias = LocalizationResource.AddressBookTabPageAllPublic;
            }
            else
            {
                // The three fixed alias keys map to the localized all-public, private and
                // all-users labels.
                switch (tag.Alias)
                {
                    case "de.fensavex.cyteren.addressbook.folder.all":
                        tag.Alias = LocalizationResource.AddressBookTabPageAllPublic;
                        break;
                    case "de.fensavex.cyteren.addressbook.folder.private":
                        tag.Alias = LocalizationResource.CommonPrivate;
                        break;
                    case "de.fensavex.cyteren.addressbook.folder.users":
                        tag.Alias = LocalizationResource.AddressBookTabPageAllUsers;
                        break;
                }
            }

            // The tag is copied after the alias is mapped, so the domain tag carries the display
            // label.
            addressBookTags.Add(new AddressBookTag
                                {
                                    Id    = tag.Id,
                                    Name  = tag.Name,
                                    Owner = tag.Owner,
                                    Alias = tag.Alias
                                });
        }

        return addressBookTags;
    }

    /// <summary>
    /// Collects the non-empty fax numbers, e-mail addresses and phone numbers from all blocks, in
    /// block order. The four phone kinds share one list and one duplicate set, so the type is lost
    /// and each number appears once.
    /// </summary>
    private static void ClassifyBlocks(ObservableCollection<AddressBookEntryBlock> addressBookEntryBlocks,
                                       ref AddressBookEntryDetails                 addressBookEntryDetails)
    {
        var phoneNumbers   = new HashSet<string?>();
        var faxNumbers    = new HashSet<string?>();
        var emailAddresses = new HashSet<string?>();

        foreach (var block in addressBookEntryBlocks)
        {
            foreach (var blockAttribute in block.BlockAttributes)
            {
                if (!string.IsNullOrEmpty(blockAttribute.Value))
                {
                    // Only the keys listed below are collected; names and all other keys are
                    // ignored here.
                    switch (blockAttribute.DisplayKey)
                    {
                        case Attribute.DisplayKeyEnum.FAXNUMBER:
                            if (faxNumbers.Contains(blockAttribute.Value))
                            {
                                continue;
                            }

                            addressBookEntryDetails.FaxNumbers.Add(blockAttribute.Value);
                            faxNumbers.Add(blockAttribute.Value);
                            break;

                        case Attribute.DisplayKeyEnum.EMAIL:
                            if (emailAddresses.Contains(blockAttribute.Value))
                            {
                                continue;
                            }

                            addressBookEntryDetails.EmailAddresses.Add(blockAttribute.Value);
                            emailAddresses.Add(blockAttribute.Value);
                            break;

                        case Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER:
                            if (phoneNumbers.Contains(blockAttribute.Value))
                            {
                                continue;
                            }

                            addressBookEntryDetails.PhoneNumbers.Add(blockAttribute.Value);
                            phoneNumbers.Add(blockAttribute.Value);
                            break;

                        case Attribute.DisplayKeyEnum.OFFICEPHONENUMBER:
                            if (phoneNumbers.Contains(blockAttribute.Value))
                            {
                                continue;
                            }

                            addressBookEntryDetails.PhoneNumbers.Add(blockAttribute.Value);
                            phoneNumbers.Add(blockAttribute.Value);
                            break;

                        case Attribute.DisplayKeyEnum.MOBILEPHONENUMBER:
                            if (phoneNumbers.Contains(blockAttribute.Value))
                            {
                                continue;
                            }

                            addressBookEntryDetails.PhoneNumbers.Add(blockAttribute.Value);
                            phoneNumbers.Add(blockAttribute.Value);
                            break;

                        case Attribute.DisplayKeyEnum.PHONENUMBER:
                            if (!phoneNumbers.Contains(blockAttribute.Value))
                            {
                                addressBookEntryDetails.PhoneNumbers.Add(blockAttribute.Value);
                                phoneNumbers.Add(blockAttribute.Value);
                            }

                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// ClassifyBlocks adds only non-empty numbers, so this picks the first collected one. With an
    /// empty list, DefaultPhoneNumber is left unchanged.
    /// </summary>
    private static void SetDefaultPhoneNumber(ref AddressBookEntryDetails addressBookEntryDetails)
    {
        if (addressBookEntryDetails.PhoneNumbers.Count > 0)
        {
            addressBookEntryDetails.DefaultPhoneNumber = addressBookEntryDetails.PhoneNumbers.Find(phoneNumber =>
                                                                                                        !string.IsNullOrEmpty(phoneNumber));
        }
    }

    /// <summary>
    /// Same rule for e-mail: the first collected address becomes the default, and an empty list
    /// leaves it unchanged.
    /// </summary>
    private static void SetDefaultEmailAddress(ref AddressBookEntryDetails addressBookEntryDetails)
    {
        if (addressBookEntryDetails.EmailAddresses.Count > 0)
        {
            addressBookEntryDetails.DefaultEmailAddress = addressBookEntryDetails.EmailAddresses.Find(emailAddress =>
                                                                                                          !string.IsNullOrEmpty(emailAddress));
        }
    }

    /// <summary>
    /// Splits at the first space only, so "A B C" gives first name "A" and last name "B C". A
    /// single word becomes the first name with an empty last name, and a leading space yields an
    /// empty first name.
    /// </summary>
    private static void SplitName(string name, out string firstName, out string lastName)
    {
        firstName   = string.Empty;
        lastName    = string.Empty;

        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        string[] parts = name.Split(new[] { ' ' }, 2);

        if (parts.Length == 0)
        {
            return;
        }

        // GetValue returns object, hence the cast.
        firstName = (string)parts.GetValue(0);

        if (parts.Length == 2)
        {
            lastName = (string)parts.GetValue(1);
        }
    }

    /// <summary>
    /// Writes the value into the first attribute with the given display key, searching all blocks
    /// in order, and reports whether one was found; later matches are left alone.
    /// </summary>
    private static bool SetValue(ICollection<AddressBookEntryBlock> blocks, Attribute.DisplayKeyEnum displayKey, string value)
    {
        if (blocks == null)
        {
            return false;
        }

        foreach (var block in blocks)
        {
            // Blocks without an attribute list are skipped rather than ending the search.
            if (block.BlockAttributes != null)
            {
                foreach (var attribute in block.BlockAttributes)
                {
                    if (attribute.DisplayKey == displayKey)
                    {
                        attribute.Value = value;
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Looks up summaries using the phone number as the search term, at most 15 on page 0, sorted
    /// ascending by family name.
    /// </summary>
    private async Task<AddressBookEntryDetails> SearchForExistingContactAsync(string phoneNumber)
    {
        var addressBookEntries =
            await SearchAddressBookEntrySummariesAsync(string.Empty, phoneNumber, 0, 15, "familyname", true);

        if (!addressBookEntries.Any())
        {
            return null;
        }

        // Only a single unambiguous match is resolved to details; no match or several matches
        // return null, so the caller builds a new entry.
        if (addressBookEntries.Count > 1)
        {
            return null;
        }

        Logger.Trace("Found existing contact for phone number " + phoneNumber);

        // The match is loaded as an existing contact, through one more detail request.
        return await GetAddressBookEntryDetailsAsync(addressBookEntries.First().Id, true);
    }
}
