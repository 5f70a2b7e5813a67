/*
 * Presents one voicemail entry in a list. The base list-entry view model is built with empty
 * strings and the group-call flag. The phone number it works with comes from a VoiceMailEntryProxy
 * wrapped around the domain entry. The entry's folder is mirrored onto the UI thread, and the
 * entry's own commands for playback, email memo and deletion are combined with the base class's
 * call, chat and copy commands in a context-menu factory.
 */
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Voicemail;
using CYTEREN.Domain.Services.Voicemail.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Voicemails.Controls;

public class VoicemailViewModel : ListEntryViewModel
{
    #region Private Members

    private readonly IVoicemailService _voicemailService;
    private readonly IOneHubVoicemailService _oneHubVoicemailService;
    private bool _disposed;

    #endregion

    #region Public Properties

    internal string VoicemailId { get; }

    /// <summary>
    /// Returns null once Dispose has released the proxy.
    /// </summary>
    protected override string PhoneNumber => EntryProxy?.PhoneNumber;

    [ObservableAsProperty] public OneHubVoicemailFolder VoicemailFolder { get; }

    public VoiceMailEntryProxy EntryProxy { get; private set; }

    /// <summary>
    /// This is a factory rather than a list, so each call builds fresh entries around the current
    /// commands.
    /// </summary>
    public Func<List<ContextMenuEntry>> ContextMenuEntries { get; }

    #region Commands

    public ReactiveCommand<Unit, Unit> CommandPlayWithPhone { get; }
    public ReactiveCommand<Unit, Unit> CommandSendCallMemoAsEmail { get; }
    public ReactiveCommand<Unit, Unit> CommandDeleteEntry { get; }

    #endregion

    #endregion

    #region Constructors

    /// <summary>
    /// The voicemail service is required and is used for deletion. The OneHub voicemail service
    /// falls back to the Splat locator and is used for playback by phone.
    /// </summary>
    public VoicemailViewModel(OneHubVoicemailEntry voicemailEntry,
        IVoicemailService voicemailService,
        IOneHubVoicemailService oneHubVoicemailService = null, IScheduler scheduler = null) : base(string.Empty,
        string.Empty, voicemailEntry.IsGroupCall)
    {
        EntryProxy = new VoiceMailEntryProxy(voicemailEntry);

        _voicemailService = voicemailService;

        _oneHubVoicemailService =
            oneHubVoicemailService ?? Locator.Current.GetService<IOneHubVoicemailService>();

        VoicemailId = voicemailEntry.Id;

        // _cleanUp can be used here even though it is declared further down, because field
        // initializers run before the constructor body.
        _cleanUp.Add(this.WhenAnyValue(x => x.EntryProxy.VoicemailFolder)
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .ToPropertyEx(this, x => x.VoicemailFolder));


        CommandPlayWithPhone = ReactiveCommand.Create(PlayVoicemailWithPhone);

        CommandSendCallMemoAsEmail = ReactiveCommand.Create(SendCallMemoAsEmail);

        CommandDeleteEntry = ReactiveCommand.CreateFromTask(DeleteEntryAsync);

        ContextMenuEntries = () =>
        [
            new ContextMenuEntry(LocalizationResource.VoicemailListMenuItemPlayRecordingWithPhone,
                ImageManager.GetImageUri("play.svg"), CommandPlayWithPhone),
            new ContextMenuEntry(LocalizationResource.CommonPlaceCall, ImageManager.GetImageUri("telephone.svg"),
                PlaceCallCommand),
            new ContextMenuEntry(LocalizationResource.CommonSendChatMessage, ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
                ShowRelatedChatCommand),
            new ContextMenuEntry(LocalizationResource.CommonMenuItemCopyPhoneNumber,
                ImageManager.GetImageUri("copy.svg"), CopyPhoneNumberCommand),
            new ContextMenuEntry(LocalizationResource.CommonSendMemoViaEmail, ImageManager.GetImageUri("mail.svg"),
                CommandSendCallMemoAsEmail),
            new ContextMenuEntry(LocalizationResource.CommonDelete, ImageManager.GetImageUri("trash.svg"),
                CommandDeleteEntry)
        ];
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Asks the service to play the voicemail by phone, using the id captured at construction.
    /// </summary>
    private void PlayVoicemailWithPhone() => _oneHubVoicemailService.CallVoicemailViaPhoneAsync(VoicemailId);

    private void SendCallMemoAsEmail()
    {
        // The name counts only when it is set and differs from the number. An entry whose name
        // equals its number gets the short subject.
        var hasName = !string.IsNullOrEmpty(EntryProxy.Name) && EntryProxy.Name != EntryProxy.PhoneNumber;
        // The "f" format is the current culture's long date followed by its short time.
        var dateTime = EntryProxy.Timestamp.ToString("f");
        var emailName = hasName
            ? LocalizationResource.VoicemailMemoEmailSubjectLong
            : LocalizationResource.VoicemailMemoEmailSubjectShort;

        // The long template receives name, number and date as arguments 0 to 2. The short template
        // receives number and date as arguments 0 and 1.
        var emailSubject = hasName
            ? string.Format(emailName, EntryProxy.Name, EntryProxy.PhoneNumber, dateTime)
            : string.Format(emailName, EntryProxy.PhoneNumber, dateTime);

        // No recipient is filled in, and the subject is also used as the message body.
        ProcessUtils.OpenEmail(string.Empty, emailSubject, emailSubject);
    }

    private async Task DeleteEntryAsync() => await _voicemailService.DeleteEntryAsync(EntryProxy.Id);

    private readonly CompositeDisposable _cleanUp = new();

    #endregion

    #region Dispose

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();

                CommandSendCallMemoAsEmail?.Dispose();
                CommandDeleteEntry?.Dispose();

                // The proxy is disposed because the constructor created it. It is set to null
                // afterwards, so PhoneNumber returns null from then on.
                EntryProxy?.Dispose();
                EntryProxy = null;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
