/*
 * Represents one fax in the fax list by wrapping the entry in a proxy and offering commands to
 * open, mail, move and delete it. The state text is derived once, while the state icon follows the
 * proxy's folder and failed flag. Opening and moving are chained: the value ShowFaxCommand returns
 * is fed to MoveFaxCommand, so viewing a fax can also relocate it.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Proxies;
using CYTEREN.UI.Utils;
using CYTEREN.Utils;
using Splat;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.FaxList.Controls;

public class FaxListEntryViewModel : ListEntryViewModel
{
    private readonly IFaxListService _faxListService;
    private readonly IOneHubFaxService _oneHubFaxService;
    private bool _disposed;

    private readonly IDisposable _faxStateIconSubscribe;
    private readonly IDisposable _showFaxMoveSubscribe;

    private readonly NLog.Logger _logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// The base receives the chat id, the remote user id and whether the fax belongs to a group (a
    /// non-empty GroupId); the remaining base arguments are null.
    /// </summary>
    public FaxListEntryViewModel(
        OneHubFaxEntry     faxEntry,
        IFaxListService    faxListService,
        IOneHubFaxService? oneHubFaxService = null,
        IScheduler?        scheduler = null)
        : base(faxEntry.ChatId, faxEntry.RemoteParticipant.UserId, !string.IsNullOrEmpty(faxEntry.GroupId), null, null, null, null, null)
    {
        FaxEntryProxy = new FaxEntryProxy(faxEntry);
        // Computed once from the entry's initial folder and partial flag, so it does not follow
        // later folder changes on the proxy.
        FaxStateText = FaxListUtils.GetFaxStateText(faxEntry.FaxFolder, faxEntry.Partial);

        _faxListService = faxListService ??
            Locator.Current.GetService<IFaxListService>()!;
        _oneHubFaxService = oneHubFaxService ??
            Locator.Current.GetService<IOneHubFaxService>()!;

        // Recomputes the icon whenever FaxFolder or IsFailed changes on the proxy and publishes it
        // to the generated FaxStateIcon property.
        _faxStateIconSubscribe =
            this.WhenAnyValue(
                    x => x.FaxEntryProxy.FaxFolder,
                    x => x.FaxEntryProxy.IsFailed,
                    FaxListUtils.GetFaxStateIconUri)
                .ObserveOn(scheduler ?? RxApp.TaskpoolScheduler)
                .ToPropertyEx(this, x => x.FaxStateIcon);

        // Evaluated once at construction because a Return observable never changes, so the move
        // command stays enabled or disabled by the folder the fax was in when this entry was
        // created.
        IObservable<bool> canMoveFax = Observable.Return(
            FaxEntryProxy.FaxFolder is OneHubFaxFolder.Unread or OneHubFaxFolder.Read);

        ShowFaxCommand = ReactiveCommand.CreateFromTask<FaxFolder?>(ShowFaxAsync);
        SendCallMemoAsEmailCommand = ReactiveCommand.Create(SendCallMemoAsEmail);
        MoveFaxCommand = ReactiveCommand.CreateFromTask<FaxFolder?>(MoveFaxAsync, canMoveFax);
        DeleteFaxEntryCommand = ReactiveCommand.CreateFromTask(DeleteFaxEntryAsync);

        // Pipes each ShowFaxCommand result into MoveFaxCommand. InvokeCommand respects canMoveFax,
        // so only faxes that started in Unread or Read get moved.
        _showFaxMoveSubscribe = ShowFaxCommand.InvokeCommand(MoveFaxCommand);
    }

    protected override string PhoneNumber => FaxEntryProxy.PhoneNumber;

    [ObservableAsProperty]
    public ImageSource FaxStateIcon { get; }

    public FaxEntryProxy FaxEntryProxy { get; private set; }

    public string FaxStateText { get; }

    public ReactiveCommand<Unit, FaxFolder?> ShowFaxCommand { get; }

    public ReactiveCommand<Unit, Unit> SendCallMemoAsEmailCommand { get; }

    public ReactiveCommand<FaxFolder?, Unit> MoveFaxCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteFaxEntryCommand { get; }

    /// <summary>
    /// Uses the cached file path, or downloads the fax and caches the path when there is none.
    /// Returns Inbox when no path is available, which the chained move maps to Unread. Otherwise it
    /// returns null after trying to open the file, which maps to Read. Errors while opening are
    /// logged, not rethrown.
    /// </summary>
    private async Task<FaxFolder?> ShowFaxAsync()
    {
        string? faxFilePath = FaxEntryProxy.FaxFilePath;

        if (string.IsNullOrEmpty(faxFilePath))
        {
            faxFilePath = await _oneHubFaxService.DownloadFaxAsync(FaxEntryProxy.Id);

            if (FaxEntryProxy != null)
            {
                FaxEntryProxy.FaxFilePath = faxFilePath;
            }
        }

        if (string.IsNullOrEmpty(faxFilePath))
        {
            return FaxFolder.Inbox;
        }

        try
        {
            ProcessUtils.TryOpenProcess(faxFilePath);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }

    private void SendCallMemoAsEmail()
    {
        string phoneNumber = FaxEntryProxy.PhoneNumber;
        // The "f" format gives the full date with a short time in the current culture.
        string timestamp = FaxEntryProxy.Timestamp.ToString("f");

        // The subject template depends on direction; placeholder 0 is the phone number and 1 is
        // the timestamp. The subject is also passed as the body, with an empty recipient.
        string subject = string.Format(
            FaxEntryProxy.IsIncomingFax
                ? LocalizationResource.FaxMemoEmailSubjectInbound
                : LocalizationResource.FaxMemoEmailSubjectOutbound,
            phoneNumber,
            timestamp);

        ProcessUtils.OpenEmail(string.Empty, subject, subject);
    }

    private async Task MoveFaxAsync(FaxFolder? faxFolder)
    {
        // Null maps to Read, and Archive and Trash map to their counterparts. Every other value,
        // including Inbox, maps to Unread.
        OneHubFaxFolder targetFolder = faxFolder switch
        {
            null              => OneHubFaxFolder.Read,
            FaxFolder.Archive => OneHubFaxFolder.Archive,
            FaxFolder.Trash   => OneHubFaxFolder.Trash,
            _                 => OneHubFaxFolder.Unread
        };

        await _faxListService.MoveEntryAsync(FaxEntryProxy.Id, targetFolder);
    }

    private async Task DeleteFaxEntryAsync()
    {
        await _faxListService.DeleteEntryAsync(FaxEntryProxy.Id);
    }

    /// <summary>
    /// Disposes the subscriptions, commands and proxy once, then clears the proxy reference;
    /// base.Dispose still runs on each call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _faxStateIconSubscribe?.Dispose();
                _showFaxMoveSubscribe?.Dispose();
                ShowFaxCommand?.Dispose();
                SendCallMemoAsEmailCommand?.Dispose();
                MoveFaxCommand?.Dispose();
                DeleteFaxEntryCommand?.Dispose();
                FaxEntryProxy?.Dispose();
                FaxEntryProxy = null!;
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
