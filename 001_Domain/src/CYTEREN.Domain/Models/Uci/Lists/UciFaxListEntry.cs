/*
 * Converts a UCI fax-list record into a list entry and takes the other party's number from the
 * caller or the called side, depending on whether the fax is incoming. The folder is exposed both
 * as a property and as the FolderChanged stream. Exceptions during construction are logged and
 * leave later properties at their defaults.
 */
namespace CYTEREN.Domain.Models.Uci.Lists;

using System.Reactive.Linq;
using System.Reactive.Subjects;

using NLog;

using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;

using de.cyteren.integration.uci.java.v30.types;

public class UciFaxListEntry : ListEntry
{
    private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Holds the latest folder for late subscribers; because the constructor assigns UciFaxFolder,
    /// the initial folder is already replayed to anyone subscribing afterwards.
    /// </summary>
    private readonly ISubject<UciFaxFolder> _folderChanged = new ReplaySubject<UciFaxFolder>(1);

    internal UciFaxListEntry(FaxListEntry entry, IPhoneNumberConverterService? phoneNumberConverter = null)
    {
        try
        {
            Id = entry.getId();
            GroupId = entry.getGroupId();
            GroupName = string.Empty;
            
            IsGroupFax = entry.isGroupFax();
            
            try
            {
                // Mapped by ordinal position, so UciFaxFolder must list its members in the UCI
                // enum's order; any failure places the entry in FaxNew.
                UciFaxFolder = (UciFaxFolder) entry.getFolder().ordinal();
            }
            catch (Exception)
            {
                UciFaxFolder = UciFaxFolder.FaxNew;
            }

            CallDescription = entry.getCallDescription();
            CalledNumber = entry.getCalledNumber();
            CallerNumber = entry.getCallerNumber();
            CallerAccountId = entry.getCallPartnerAccountId();
            Name = CallDescription;

            // An incoming fax shows the sender as the other party; otherwise the called number is
            // used.
            if (entry.isIncomingFax())
            {
                IsIncomingFax = true;
                PhoneNumber = phoneNumberConverter?.StripOwnCountryCodeIfConfigured(CallerNumber, PhoneNumberSource.IsUciCallList) ?? CallerNumber;
            }
            else
            {
                IsIncomingFax = false;
                PhoneNumber = phoneNumberConverter?.StripOwnCountryCodeIfConfigured(CalledNumber, PhoneNumberSource.IsUciCallList) ?? CalledNumber;
            }

            StartTime = entry.getReceptionTime()
                .ConvertUciTimestampWithAdjustment();
            Timestamp = StartTime;

            IsPartialFax = entry.isPartial();
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    }

    public IObservable<UciFaxFolder> FolderChanged => _folderChanged.AsObservable();

    public UciFaxFolder UciFaxFolder
    {
        get => _uciFaxFolder;
        // Unlike the other change streams in these models, every assignment emits, even when the
        // value is unchanged.
        set
        {
            _uciFaxFolder = value;
            _folderChanged.OnNext(value);
        }
    }
    
    public string GroupId { get; set; }

    public string CallDescription { get; set; }

    public bool IsPartialFax { get; set; }

    public bool IsIncomingFax { get; set; }

    public bool IsGroupFax { get; set; }

    private UciFaxFolder _uciFaxFolder;
}
