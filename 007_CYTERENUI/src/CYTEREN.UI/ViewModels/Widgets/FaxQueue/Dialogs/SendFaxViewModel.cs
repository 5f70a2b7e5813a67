/*
 * Backs the send-fax dialog. The user types a name or number into SearchTerm, picks a PDF through
 * a file dialog or by dropping it, and can add a cover sheet; EnqueueFax then hands a QueuedFax to
 * the fax queue service and closes the dialog. SearchTerm drives two things: contact suggestions,
 * which the search service delivers as a change stream bound to SearchResults, and the number to
 * dial, which is cleaned from the term. Each new suggestion request cancels the wait for the one
 * before it. Dispose releases the search pipeline, any pending waits and the search service.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DynamicData;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CYTEREN.Domain.Services.Call.Phone.Interfaces;
using CYTEREN.Domain.Services.Call.Phone.Models;
using CYTEREN.Domain.Services.Fax;
using CYTEREN.Domain.Services.Fax.Models;
using CYTEREN.Domain.Services.Search;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper.DragDrop;
using CYTEREN.UI.Helper.DragDrop.Interfaces;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Widgets.FaxQueue.Dialogs.Controls;
using CYTEREN.Utils.Extensions;
using Splat;
using DropTargetHighlightAdorner = GongSolutions.Wpf.DragDrop.DropTargetHighlightAdorner;

namespace CYTEREN.UI.ViewModels.Widgets.FaxQueue.Dialogs;

public class SendFaxViewModel : DialogViewModel, ISuggestionProvider, IDropTarget
{
    private readonly IFaxQueueService _faxQueueService;
    private readonly ISearchService _searchService;
    private readonly IPhoneNumberConverterService _phoneNumberConverterService;
    private readonly IDialogService _dialogService;

    private bool _disposed;

    private readonly IDisposable? _searchResultsSubscribe;
    /// <summary>
    /// Holds waits for searches still in progress; GetSuggestionsAsync adds and removes them, and
    /// Dispose disposes any that remain.
    /// </summary>
    private readonly List<IDisposable> _searchFinishedTasks;
    private readonly ReadOnlyObservableCollection<SendFaxEntityStatusFieldViewModel> _searchResults;

    /// <summary>
    /// Cancels the wait of the current suggestion request; it is replaced under _lockToken on every
    /// new search and in CancelSearch.
    /// </summary>
    private CancellationTokenSource? _searchRequestCancellation;
    private readonly object _lockToken;

    public override DialogType DialogType => DialogType.OverlappedClose;

    public override DialogProperties? DialogProperties =>
        new()
        {
            Title = LocalizationResource.WindowSendFaxTitle,
            Width = 620.0,
            Height = 630.0,
            Topmost = true
        };

    [Reactive]
    public string SearchTerm { get; set; } = string.Empty;

    [Reactive]
    public string? FilePath { get; set; }

    [Reactive]
    public bool CreateCoverSheet { get; set; }

    [Reactive]
    public string? CoverSheetSubject { get; set; }

    [Reactive]
    public string? CoverSheetText { get; set; }

    public ReadOnlyObservableCollection<SendFaxEntityStatusFieldViewModel> SearchResults => _searchResults;

    public ReactiveCommand<Unit, string?> CommandOpenFilePathDialog { get; }

    public ReactiveCommand<Unit, Unit> CommandRemoveFilePath { get; }

    public ReactiveCommand<Unit, Unit> CommandEnqueueFax { get; }

    private readonly NLog.Logger? _logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();

    public SendFaxViewModel(
        IFaxQueueService? faxQueueService = null,
        ISearchService? searchService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
    {
        _faxQueueService = faxQueueService ?? Locator.Current.GetService<IFaxQueueService>();
        _searchService = searchService ?? Locator.Current.GetService<ISearchService>();
        _phoneNumberConverterService = phoneNumberConverterService ?? Locator.Current.GetService<IPhoneNumberConverterService>();
        _dialogService = dialogService ?? Locator.Current.GetService<IDialogService>();

        _searchFinishedTasks = [];
        _lockToken = new object();

        // Each search hit becomes a status field built from its UserDetails when present,
        // otherwise from its ResolvedContact. Hits with no fax number are dropped, and the rest
        // are bound on the UI scheduler. DisposeMany disposes the view models as they leave the
        // list. The 25 is Bind's reset threshold: larger change sets reset the collection instead
        // of being applied item by item.
        _searchResultsSubscribe = _searchService.SearchResults()
            .Transform(
                x =>
                {
                    if (x.UserDetails != null)
                    {
                        return new SendFaxEntityStatusFieldViewModel(x.UserDetails);
                    }

                    return new SendFaxEntityStatusFieldViewModel(x.ResolvedContact);
                })
            .Filter(x => x.FaxNumbers.Any())
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _searchResults, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(_logger, "Error in search results observable pipeline");

        // Enabling rule for CommandEnqueueFax: the cleaned SearchTerm must be a non-empty number,
        // and then either a file is chosen or the cover sheet is on with a subject or text. For
        // example, with a valid number, no file, CreateCoverSheet true and only a subject, the
        // command is enabled; turning the cover sheet off disables it again.
        var executeQueueFax = this.WhenAnyValue(
            x => x.SearchTerm,
            x => x.FilePath,
            x => x.CreateCoverSheet,
            x => x.CoverSheetSubject,
            x => x.CoverSheetText,
            (searchTerm, filePath, createCover, coverSubject, coverText) =>
            {
                // The search term doubles as the fax number. EnqueueFax cleans it with the same
                // call, so the number that enables the command is the number that gets queued.
                var faxNumber = _phoneNumberConverterService?.CleanAndFixDialString(
                    searchTerm, PhoneNumberSource.OneHubPhoneBook);

                var canExecuteWithFilePath = !string.IsNullOrEmpty(faxNumber) && !string.IsNullOrEmpty(filePath);

                if (canExecuteWithFilePath)
                {
                    return true;
                }

                var canExecute = !string.IsNullOrEmpty(faxNumber) && createCover &&
                    (!string.IsNullOrEmpty(coverSubject) || !string.IsNullOrEmpty(coverText));

                if (canExecute)
                {
                    return true;
                }

                return false;
            });

        CommandOpenFilePathDialog = ReactiveCommand.Create<Unit, string?>(_ => OpenFilePathDialog());

        CommandRemoveFilePath = ReactiveCommand.Create<Unit>(_ => FilePath = null);

        CommandEnqueueFax = ReactiveCommand.Create(EnqueueFax, executeQueueFax);

        // Whatever the dialog returns replaces FilePath, so cancelling the dialog returns null and
        // also clears a file chosen earlier.
        CommandOpenFilePathDialog
            .Subscribe(filePath => FilePath = filePath);
    }

    /// <summary>
    /// Opens the dialog with a file already chosen. FilePath is set after the main constructor has
    /// wired the enabling rule, so the rule sees it.
    /// </summary>
    public SendFaxViewModel(
        string filePath,
        IFaxQueueService? faxQueueService = null,
        ISearchService? searchService = null,
        IPhoneNumberConverterService? phoneNumberConverterService = null,
        IDialogService? dialogService = null,
        IScheduler? scheduler = null)
        : this(faxQueueService, searchService, phoneNumberConverterService, dialogService, scheduler)
    {
        FilePath = filePath;
    }

    /// <summary>
    /// An empty term counts as valid and a single character is rejected. Longer terms need at least
    /// one ASCII letter or digit anywhere, so "+4" passes and "--" does not.
    /// </summary>
    public bool IsSearchTermValid(string searchTerm)
    {
        if (searchTerm.Length == 0)
        {
            return true;
        }

        if (searchTerm.Length < 2)
        {
            return false;
        }

        return Regex.Match(searchTerm, "[a-zA-Z0-9]+").Success;
    }

    public async Task GetSuggestionsAsync(string searchTerm)
    {
        string searchId;
        Task searchFinishedTask;

        // Under the lock, the previous request's wait is cancelled and a fresh token and id are
        // created, so concurrent calls cannot interleave these steps.
        lock (_lockToken)
        {
            _searchRequestCancellation?.Cancel();
            _searchRequestCancellation = new CancellationTokenSource();

            searchId = Guid.NewGuid().ToString();

            var searchFinished = _searchService.SearchFinished.Where(x => x.Equals(searchId));
            // ToTask subscribes at once, so the wait for this id is in place before Search starts
            // below and an early finish signal for it is not missed.
            searchFinishedTask = searchFinished.FirstAsync().ToTask(_searchRequestCancellation.Token);
        }

        _searchFinishedTasks.Add(searchFinishedTask);

        // This method only waits for the matching finish signal; the results themselves arrive
        // through the SearchResults pipeline.
        _searchService.Search(searchTerm, searchId, false, true);

        try
        {
            // A newer request or CancelSearch cancels this wait. The resulting
            // OperationCanceledException is only logged as a warning, so the caller's task still
            // completes normally.
            await searchFinishedTask;
        }
        catch (OperationCanceledException ex)
        {
            _logger?.Warn(ex.Message);
        }
        finally
        {
            // The wait is removed whether the search finished or was cancelled, so the list holds
            // only pending waits.
            _searchFinishedTasks.Remove(searchFinishedTask);
        }
    }

    public void ClearSuggestions()
    {
        SearchTerm = string.Empty;

        // Issues a search with an empty term and id; unlike CancelSearch, this does not cancel a
        // pending wait.
        _searchService.Search(string.Empty, string.Empty, false, true);
    }

    public void CancelSearch()
    {
        // Cancelling ends any GetSuggestionsAsync call that is still awaiting, through its catch
        // block.
        lock (_lockToken)
        {
            _searchRequestCancellation?.Cancel();
            _searchRequestCancellation = new CancellationTokenSource();
        }

        _searchService.Search(string.Empty, string.Empty, false, true);
    }

    private string? OpenFilePathDialog()
    {
        var initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Starts in the user's Documents folder with a PDF-only filter; an empty result is turned
        // into null.
        var filePath = _dialogService.GetFilePathDialog(initialDirectory, "PDF(*.pdf)|*.pdf", -1);

        if (!string.IsNullOrEmpty(filePath))
        {
            return filePath;
        }

        return null;
    }

    private void EnqueueFax()
    {
        var faxNumber = _phoneNumberConverterService?.CleanAndFixDialString(
            SearchTerm, PhoneNumberSource.OneHubPhoneBook);

        // With a cover sheet, a new temporary PDF is queued: the cover page followed by any chosen
        // file. DeleteTemporaryFile is true only in that case, so the user's own file is never
        // marked for deletion.
        var targetFilePath = CreateCoverSheet
            ? CreateFileWithCoverSheet()
            : FilePath;

        var queuedFax = new QueuedFax
        {
            FaxNumber = faxNumber,
            FilePath = targetFilePath,
            DeleteTemporaryFile = CreateCoverSheet
        };

        _faxQueueService.Enqueue(queuedFax);

        // Closes the dialog with true as its result once the fax is queued.
        CloseDialog(true);
    }

    private string CreateFileWithCoverSheet()
    {
        var targetFilePath = GetTargetFilePath();
        var coverSheetSubject = CoverSheetSubject;
        var coverSheetText = CoverSheetText;

        var document = new PdfDocument();
        var page = document.AddPage();

        using (var graphics = XGraphics.FromPdfPage(page))
        {
            // The margin is 2.5 cm, about 70.87 points, on every side, so the usable width is the
            // page width minus about 141.7 points.
            var margin = XUnit.FromCentimeter(2.5).Point;
            var subjectFont = new XFont("Arial", 12, XFontStyleEx.Bold);
            var textFont = new XFont("Arial", 10, XFontStyleEx.Regular);
            var textFormatter = new XTextFormatter(graphics);
            var width = page.Width.Point - 2 * margin;

            // The subject gets a box two subject-font lines high at the top margin. The text
            // starts three subject lines below the margin, leaving one blank line, and its box is
            // as tall as the page minus both margins.
            textFormatter.DrawString(coverSheetSubject ?? string.Empty, subjectFont, XBrushes.Black,
                new XRect(margin, margin, width, 2 * subjectFont.Height));
            textFormatter.DrawString(coverSheetText ?? string.Empty, textFont, XBrushes.Black,
                new XRect(margin, margin + 3 * subjectFont.Height, width, page.Height.Point - 2 * margin));
        }

        // Pages of the chosen file, if there is one, come after the cover page and before the
        // save.
        AddPagesOfExistingFile(document);

        document.Save(targetFilePath);

        return targetFilePath;
    }

    private void AddPagesOfExistingFile(PdfDocument document)
    {
        var sourceFilePath = FilePath;

        if (string.IsNullOrEmpty(sourceFilePath))
        {
            return;
        }

        // PdfSharp only lets pages be added to another document when the source was opened in
        // Import mode.
        var inputDocument = PdfReader.Open(sourceFilePath, PdfDocumentOpenMode.Import);

        foreach (var page in inputDocument.Pages)
        {
            document.AddPage(page);
        }
    }

    /// <summary>
    /// A GUID file name in the temp folder keeps each cover-sheet file distinct.
    /// </summary>
    private string GetTargetFilePath()
    {
        var tempDirectory = Path.GetTempPath();
        var tempFileName = Guid.NewGuid() + ".pdf";

        return Path.Combine(tempDirectory, tempFileName);
    }

    public void DragEnter(IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// Sets the highlight adorner and the move effect on every drag-over; only IsDropAllowed
    /// decides whether the drop is accepted.
    /// </summary>
    public void DragOver(IDropInfo dropInfo)
    {
        dropInfo.IsDropAllowed = IsDropAllowed(dropInfo.Data as IDataObject);
        dropInfo.DropTargetAdorner = typeof(DropTargetHighlightAdorner);
        dropInfo.Effects = DragDropEffects.Move;
    }

    public void DragLeave(IDropInfo dropInfo)
    {
    }

    /// <summary>
    /// Repeats the checks from DragOver and takes only the first dropped file; any others are
    /// ignored.
    /// </summary>
    public void Drop(IDropInfo dropInfo)
    {
        if (!dropInfo.IsDropAllowed)
        {
            return;
        }

        if (dropInfo.Data is not IDataObject iData)
        {
            return;
        }

        if (!iData.GetDataPresent(DataFormats.FileDrop))
        {
            return;
        }

        var files = iData.GetData(DataFormats.FileDrop) as string[];

        FilePath = files?.FirstOrDefault();
    }

    /// <summary>
    /// Only the first file's extension counts, and the comparison is case-sensitive, so "scan.PDF"
    /// is refused. An empty array gives a null extension and therefore false, and any exception
    /// also gives false.
    /// </summary>
    private bool IsDropAllowed(IDataObject? dataObject)
    {
        if (dataObject?.GetData(DataFormats.FileDrop) is not string[] files)
        {
            return false;
        }

        try
        {
            return Path.GetExtension(files.FirstOrDefault()) == ".pdf";
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Cancels and disposes the current token source, then disposes the results pipeline, any waits
    /// still pending, CommandEnqueueFax and the search service itself. The _disposed flag stops a
    /// second call from repeating this, while base.Dispose runs each time.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _searchRequestCancellation?.Cancel();
                _searchRequestCancellation?.Dispose();

                _searchResultsSubscribe?.Dispose();
                _searchFinishedTasks?.ForEach(task => task.Dispose());

                CommandEnqueueFax?.Dispose();

                _searchService?.Dispose();
            }

            _disposed = true;
        }

        base.Dispose(disposing);
    }
}
