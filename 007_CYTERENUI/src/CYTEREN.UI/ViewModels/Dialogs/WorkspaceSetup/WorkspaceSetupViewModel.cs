/*
 * Drives the dialog in which a user builds or edits a workspace: a title, an icon and a grid of
 * frames filled from attachable items. The private constructor sets up the shared state: the icon
 * choices, three live lists of attachables (default ones filtered by capability, web view widgets
 * and queues), the commands and the interactions. The public constructors then load the workspace,
 * which is either newly created, built from a template or found by id. An attach command from any
 * attachable places that item in the first free grid cell. Submit writes the edits through Save,
 * Cancel offers to save when IsWorkspaceChanged finds a difference, and Reset restores the stored
 * state. Frames are converted between stored frames or template frames and setup frame view
 * models, and GetGridAttachable matches each frame to its attachable.
 */
using DynamicData;
using DynamicData.Aggregation;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using CYTEREN.Domain.Services.Capability;
using CYTEREN.Domain.Services.Capability.Models;
using CYTEREN.Domain.Services.Me;
using CYTEREN.Domain.Services.Queue;
using CYTEREN.Domain.Utils;
using CYTEREN.Localization;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.Services.Dialogs.Models;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Base;
using CYTEREN.UI.ViewModels.Dialogs.Messages;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.UI.ViewModels.Workspaces;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using SolvaRia.Utils;

namespace CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup;

public class WorkspaceSetupViewModel : DialogViewModel
{
    #region Fields

    /// <summary>
    /// Holds every subscription the constructor creates; disposing it in Dispose stops the list
    /// bindings and the merged attach stream.
    /// </summary>
    private readonly CompositeDisposable _cleanUp = new();
    private readonly IWorkspaceService _workspaceService;
    /// <summary>
    /// True for blank and template workspaces; Save uses it to decide whether the workspace is
    /// added to the service or only saved.
    /// </summary>
    private readonly bool _isNewWorkspace;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Assigned by Bind in the private constructor and kept in sync with the setup service's
    /// attachables that pass HasRequiredCapabilities.
    /// </summary>
    private readonly ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? _defaultAttachables;
    /// <summary>
    /// Assigned by Bind; holds one attachable per web view whose display type is Widget.
    /// </summary>
    private readonly ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? _webViewAttachables;
    private readonly IOneHubCapabilityService _oneHubCapabilityService;
    /// <summary>
    /// Assigned by Bind from the queue list; its item count drives IsQueueAssigned.
    /// </summary>
    private ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? _queueAttachables;
    /// <summary>
    /// The workspace being edited. IsWorkspaceChanged and ResetAsync compare against it, and Save
    /// writes into it.
    /// </summary>
    private Workspace _workspace;
    private bool _disposed;
    #endregion

    #region Properties

    public Uri Placeholder { get; } = ImageManager.GetImageUri("empty_workspace_placeholder.svg", ImageCategory.Workspaces);

    // Step 1
    [Reactive] public string? WorkspaceTitle { get; set; }

    [Reactive] public Uri? WorkspaceIconUri { get; set; }

    /// <summary>
    /// For new workspaces this comes from the created workspace; when editing, it comes from the
    /// constructor argument.
    /// </summary>
    public string? WorkspaceId { get; private set; }
    
    /// <summary>
    /// Fixed icon choices, built once in the private constructor.
    /// </summary>
    public List<Uri> WorkspaceIcons { get; private set; }

    // Step 2
    [Reactive] public List<IGridExFrame>? Frames { get; set; }

    public ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? DefaultAttachables => _defaultAttachables;
    public ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? WebViewAttachables => _webViewAttachables;
    public ReadOnlyObservableCollection<WorkspaceSetupAttachableViewModel>? QueueAttachables => _queueAttachables;
    
    /// <summary>
    /// True while at least one queue is bound, for example false with 0 queues and true with 2.
    /// </summary>
    [ObservableAsProperty] public bool IsQueueAssigned { get; }
    #endregion

    #region Commands

    public ReactiveCommand<Unit, Unit> ResetCommand { get; }
    /// <summary>
    /// Runs HandleGridExOnErrorAsync with the error arguments raised by the grid.
    /// </summary>
    public ReactiveCommand<GridExErrorEventArgs, Unit> CommandHandleGridExOnError { get; }

    /// <summary>
    /// Each interaction passes its handler a function that shows a dialog for a given owner window
    /// and returns that dialog's result.
    /// </summary>
    public Interaction<Func<Window, bool?>, bool?> ConfirmClosing { get; }
    public Interaction<Func<Window, bool?>, bool?> ConfirmReset { get; }
    public Interaction<Func<Window, bool?>, bool?> ConfirmError { get; }
    #endregion

    #region Constructor

    /// <summary>
    /// Shared by both public constructors. It only prepares services, lists, commands and
    /// interactions; _workspace, the title, the icon and the frames are set afterwards by the
    /// public constructor that called it.
    /// </summary>
    private WorkspaceSetupViewModel(
        IOneHubMeService? oneHubMeService = null,
        IWebViewService? webViewService = null,
        IOneHubQueueService? oneHubQueueService = null,
        IWorkspaceService? workspaceService = null,
        IWorkspaceSetupService? workspaceSetupService = null,
        IOneHubCapabilityService? oneHubCapabilityService = null,
        IDialogService? dialogService = null)
    {
        _workspaceService = ValidateUtils.EnsureService(workspaceService);
        _dialogService = ValidateUtils.EnsureService(dialogService);
    
        _oneHubCapabilityService = ValidateUtils.EnsureService(oneHubCapabilityService);

        oneHubMeService = ValidateUtils.EnsureService(oneHubMeService);
        webViewService = ValidateUtils.EnsureService(webViewService);
        oneHubQueueService = ValidateUtils.EnsureService(oneHubQueueService);
        workspaceSetupService = ValidateUtils.EnsureService(workspaceSetupService);

        // The result of this permission check is passed to every queue attachable created below.
        var hasPremiumLicence = oneHubMeService.IsPermissionGranted("uci_autoprovisioning");

        WorkspaceIcons =
        [
            ImageManager.GetImageUri("telephone.svg", ImageCategory.Common),
            ImageManager.GetImageUri("chat.svg", ImageCategory.Chat),
            ImageManager.GetImageUri("meeting.svg", ImageCategory.Common),
            ImageManager.GetImageUri("contacts.svg", ImageCategory.Common),
            ImageManager.GetImageUri("overview.svg", ImageCategory.Workspaces),
            ImageManager.GetImageUri("list.svg", ImageCategory.Common),
            ImageManager.GetImageUri("star.svg", ImageCategory.Common),
            ImageManager.GetImageUri("iqueue.svg", ImageCategory.Common),
            ImageManager.GetImageUri("browser.svg", ImageCategory.Common),
            ImageManager.GetImageUri("camera.svg", ImageCategory.Common),
            ImageManager.GetImageUri("ai.svg", ImageCategory.Common),
            ImageManager.GetImageUri("functions.svg", ImageCategory.Common),
            ImageManager.GetImageUri("fax.svg", ImageCategory.Faxes),
            ImageManager.GetImageUri("record.svg", ImageCategory.Common),
            ImageManager.GetImageUri("workspace_custom.svg", ImageCategory.Workspaces)
        ];

        // Called before the default attachables are connected below.
        workspaceSetupService.ResetAttachableActiveState();

        #region AttachableThings (defaults)

        // Subscribe starts the pipeline, since Bind fills the collection only once the stream is
        // subscribed.
        workspaceSetupService
            .ConnectAttachable()
            .Filter(HasRequiredCapabilities)
            .Bind(out _defaultAttachables)
            .Subscribe()
            .DisposeWith(_cleanUp);

        #endregion

        #region AttachableThings (webviews)

        // Each web view with the Widget display type is wrapped in a new attachable view model;
        // web views of other display types are left out.
        webViewService
            .Connect()
            .Filter(webView => webView.DisplayType == WebViewDisplayType.Widget)
            .Transform(webView => new WorkspaceSetupAttachableViewModel(webView))
            .Bind(out _webViewAttachables)
            .Subscribe()
            .DisposeWith(_cleanUp);

        #endregion

        #region AttachableThings (queues)

        // Each queue is wrapped with its id, its name and the premium flag. Count after Bind emits
        // the current number of items, so IsQueueAssigned follows the queue count. ToPropertyEx
        // subscribes to the whole chain.
        oneHubQueueService.GetQueues().AsObservableChangeSet()
            .Transform(queue => new WorkspaceSetupAttachableViewModel(queue.Id, queue.Name, hasPremiumLicence))
            .Bind(out _queueAttachables)
            .Count()
            .Select(assignedQueues => assignedQueues > 0)
            .ToPropertyEx(this, x => x.IsQueueAssigned)
            .DisposeWith(_cleanUp);

        #endregion
        
        #region Commands

        ResetCommand = ReactiveCommand.CreateFromTask(ResetAsync);
        CommandHandleGridExOnError = ReactiveCommand.CreateFromTask<GridExErrorEventArgs>(HandleGridExOnErrorAsync);

        // Must run after the three Bind calls, which assign these collections. It merges the
        // AttachCommand of every item in all three lists, including items added later, and passes
        // each emitted attachable to AttachToFirstFreeFrame.
        new[] { _defaultAttachables!, _webViewAttachables!, _queueAttachables! }
            .Select(attachables => attachables.ToObservableChangeSet().MergeMany(attachable => attachable.AttachCommand))
            .Merge()
            .Subscribe(AttachToFirstFreeFrame)
            .DisposeWith(_cleanUp);

        #endregion

        #region Interactions
        
        ConfirmClosing = new Interaction<Func<Window, bool?>, bool?>();
        ConfirmReset = new Interaction<Func<Window, bool?>, bool?>();
        ConfirmError = new Interaction<Func<Window, bool?>, bool?>();

        #endregion
    }
    #endregion
    
    /// <summary>
    /// Instantiate a WorkspaceSetupViewModel
    /// </summary>
    /// <param name="workspaceTemplate"></param>
    /// <param name="oneHubMeService"></param>
    /// <param name="webViewService"></param>
    /// <param name="oneHubQueueService"></param>
    /// <param name="workspaceService"></param>
    /// <param name="workspaceSetupService"></param>
    /// <param name="oneHubCapabilityService"></param>
    /// <param name="dialogService"></param>
    public WorkspaceSetupViewModel(
        WorkspaceTemplate workspaceTemplate,
        IOneHubMeService? oneHubMeService = null,
        IWebViewService? webViewService = null,
        IOneHubQueueService? oneHubQueueService = null,
        IWorkspaceService? workspaceService = null,
        IWorkspaceSetupService? workspaceSetupService = null,
        IOneHubCapabilityService? oneHubCapabilityService = null,
        IDialogService? dialogService = null)
        : this(oneHubMeService, webViewService, oneHubQueueService, workspaceService, workspaceSetupService, oneHubCapabilityService, dialogService)
    {
        // A workspace built from a template is always treated as new.
        _isNewWorkspace = true;
        CollectWorkspaceInfos(workspaceTemplate);
    }
    
    /// <summary>
    /// Instantiate a WorkspaceSetupViewModel
    /// </summary>
    /// <param name="workspaceId"></param>
    /// <param name="oneHubMeService"></param>
    /// <param name="webViewService"></param>
    /// <param name="oneHubQueueService"></param>
    /// <param name="workspaceService"></param>
    /// <param name="workspaceSetupService"></param>
    /// <param name="oneHubCapabilityService"></param>
    /// <param name="dialogService"></param>
    public WorkspaceSetupViewModel(
        string? workspaceId,
        IOneHubMeService? oneHubMeService = null,
        IWebViewService? webViewService = null,
        IOneHubQueueService? oneHubQueueService = null,
        IWorkspaceService? workspaceService = null,
        IWorkspaceSetupService? workspaceSetupService = null,
        IOneHubCapabilityService? oneHubCapabilityService = null,
        IDialogService? dialogService = null)
        : this(oneHubMeService, webViewService, oneHubQueueService, workspaceService, workspaceSetupService, oneHubCapabilityService, dialogService)
    {
        // For a blank workspace this value is overwritten with the id of the created workspace.
        WorkspaceId = workspaceId;

        // new workspace
        if (string.IsNullOrEmpty(workspaceId))
        {
            _isNewWorkspace = true;
            CollectWorkspaceInfos();
        }
        else
        {
            _isNewWorkspace = false;
            CollectWorkspaceInfos(workspaceId);
        }
    }
    protected override bool SubmitEx()
    {
        // Saves before handing over to the base submit.
        Save();

        return base.SubmitEx();
    }

    protected override async Task<bool> CancelAsyncEx()
    {
        // Asks only when something differs from the stored workspace. On an explicit true,
        // SubmitCommand runs, which saves, and false is returned without calling the base cancel.
        // A false or null answer falls through to the base cancel and the edits are dropped.
        if (IsWorkspaceChanged() &&
            await ConfirmClosing.Handle(dialogOwner => _dialogService.ShowMessage(
                LocalizationResource.SaveChangesMessage,
                string.Empty,
                owner: dialogOwner,
                submitText: LocalizationResource.CommonSave)) == true)
        {
            await SubmitCommand.Execute();

            return false;
        }

        return await base.CancelAsyncEx();
    }

    private bool HasRequiredCapabilities(WorkspaceSetupAttachableViewModel viewModel)
    {
        // An attachable passes only if its content type exposes a static AttachableInfo.
        // Transcription frames also need the Transcriptions capability; every other frame type
        // passes without one.
        var attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(viewModel.ContentType, nameof(AttachableInfo));

        if (attachableInfo == null)
            return false;

        return attachableInfo.Value.WorkspaceFrameContentType != WorkspaceFrameContentType.Transcriptions || _oneHubCapabilityService.HasServiceCapability(OneHubServiceCapability.Transcriptions);
    }

    private void CollectWorkspaceInfos()
    {
        // Title, icon and id come from the workspace the service creates, and the grid starts
        // empty.
        _workspace = _workspaceService.CreateWorkspace();

        WorkspaceId = _workspace.Id;
        WorkspaceTitle = _workspace.Title;
        WorkspaceIconUri = ImageManager.GetImageUri(_workspace.Icon);
        Frames = [];
    }

    /// <summary>
    /// Setup workspace from template
    /// </summary>
    /// <param name="workspaceTemplate"></param>
    private void CollectWorkspaceInfos(WorkspaceTemplate workspaceTemplate)
    {
        // A fresh workspace supplies the id, while the title, icon and frames come from the
        // template.
        _workspace = _workspaceService.CreateWorkspace();

        WorkspaceId = _workspace.Id;
        WorkspaceTitle = workspaceTemplate.Name;
        WorkspaceIconUri = ImageManager.GetImageUri(workspaceTemplate.Icon);
        Frames = ConvertWorkspaceTemplateFrame(workspaceTemplate.Frames);
    }

    /// <summary>
    /// Setup workspace from workspace
    /// </summary>
    /// <param name="workspaceId"></param>
    private void CollectWorkspaceInfos(string? workspaceId)
    {
        // The id was already stored by the constructor; the rest of the displayed values come from
        // the workspace that was found.
        _workspace = _workspaceService.FindWorkspace(workspaceId);

        WorkspaceTitle = _workspace.Title;
        WorkspaceIconUri = ImageManager.GetImageUri(_workspace.Icon);
        Frames = ConvertWorkspaceFrames(_workspace.Frames);
    }


    private async Task ResetAsync()
    {
        // Only when something changed and the user confirms the discard are the title, icon and
        // frames rebuilt from _workspace. Because Save writes into _workspace, this restores the
        // last saved state.
        if (IsWorkspaceChanged() &&
            await ConfirmReset.Handle(owner => _dialogService.ShowMessage(LocalizationResource.WorkspaceSetupDiscardChangesDialogText,
                string.Empty,
                owner: owner,
                submitText: LocalizationResource.WorkspaceSetupDiscardChanges)) == true)
        {
            WorkspaceTitle = _workspace.Title;
            WorkspaceIconUri = ImageManager.GetImageUri(_workspace.Icon);
            Frames = ConvertWorkspaceFrames(_workspace.Frames);
        }
    }

    /// <summary>
    /// Attaches the attachable to the first free frame of the workspace grid, as a drop on that frame does.
    /// </summary>
    /// <param name="attachable">The attachable to attach.</param>
    private void AttachToFirstFreeFrame(WorkspaceSetupAttachableViewModel attachable)
    {
        // The grid size comes from the default values of the GridEx dependency properties, not
        // from a live grid.
        var rows = (int)GridEx.RowsProperty.DefaultMetadata.DefaultValue;
        var columns = (int)GridEx.ColumnsProperty.DefaultMetadata.DefaultValue;
        var frames = Frames ?? [];
        // The set of every cell covered by an existing frame.
        var occupiedCells = frames
            .SelectMany(frame => GridExHelper.GetAffectedCells(frame.Row, frame.Column, frame.Height, frame.Width))
            .ToHashSet();

        // Scans row by row, then column by column. The loop bounds skip positions where the item
        // would run past the grid; for example, with 4 rows and a height of 2, only rows 0 to 2
        // are tried.
        for (var row = 0; row + attachable.DefaultHeight <= rows; row++)
        {
            for (var column = 0; column + attachable.DefaultWidth <= columns; column++)
            {
                // A position is skipped if any cell of the candidate block is already occupied.
                if (GridExHelper.GetAffectedCells(row, column, attachable.DefaultHeight, attachable.DefaultWidth).Any(occupiedCells.Contains))
                    continue;

                var frame = attachable.CreateGridFrame();
                frame.Row = row;
                frame.Column = column;
                frame.Height = attachable.DefaultHeight;
                frame.Width = attachable.DefaultWidth;

                // The first free position wins. If none fits, the method returns without changing
                // Frames.
                Frames = [.. frames, frame];
                return;
            }
        }
    }

    private async Task HandleGridExOnErrorAsync(GridExErrorEventArgs e)
    {
        // Only DragStartSourceNotAllowed leads to a message. With an exception, the event is
        // tracked and a generic error is shown; without one, a specific explanation is shown.
        // Every other error returns null and shows no dialog.
        await ConfirmError.Handle(dialogOwner =>
        {
            bool? result = null;
            MessageViewModel? messageToShow = null;

            if (e.Error == GridExError.DragStartSourceNotAllowed)
            {
                if (e.Exception != null)
                {
                    SolvaRia.Utils.Utils.Tracking.TrackEvent("Error", "DropFailed", e.Exception.Message);

                    messageToShow = new MessageViewModel
                    {
                        Header = LocalizationResource.CommonUnexpectedError, Text = LocalizationResource.WorkspaceSetupDropFailedUnexpected, SubmitText = LocalizationResource.WorkspaceSetupDiscardChanges, ShowCancelButton = false
                    };
                }
                else
                {
                    messageToShow = new MessageViewModel
                    {
                        Header = LocalizationResource.WorkspaceSetupDropFailedHeader, Text = LocalizationResource.WorkspaceSetupDropFailed, SubmitText = LocalizationResource.WorkspaceSetupUnderstood, ShowCancelButton = false
                    };
                }
            }

            if (messageToShow == null)
                return null;

            // The callback sets result, so the value returned is whatever the callback has set by
            // the time ShowDialog returns, or null if it has set nothing.
            _dialogService.ShowDialog(messageToShow, "MessageViewModel",
                dialogResult => { result = dialogResult; }, dialogOwner, true, ScreenPosition.None);

            return result;
        });
    }

    /// <summary>
    /// Save workspace changes
    /// </summary>
    private void Save()
    {
        // The icon is stored as the last segment of its URI, the same form IsWorkspaceChanged
        // compares against.
        _workspace.SetTitle(WorkspaceTitle);
        _workspace.SetIcon(WorkspaceIconUri.GetLastSegment());
        _workspace.SetFrames(ConvertWorkspaceSetupFrames(Frames));

        if (_isNewWorkspace)
        {
            // Only new workspaces are added to the service; existing ones are already held there.
            _workspaceService.AddWorkspace(_workspace);
        }
        else
        {
            // Editing a default workspace gives it a fresh id and clears IsDefault, so the saved
            // workspace is no longer marked as default.
            if (_workspace.IsDefault)
            {
                _workspace.Id = CommonUtils.GetBase64EncodedGuid();
                _workspace.IsDefault = false;
            }
        }

        _workspaceService.SaveWorkspaces();
    }

    
    /// <summary>
    /// Check if workspace changed
    /// </summary>
    /// <returns></returns>
    private bool IsWorkspaceChanged()
    {
        // Checks run in order: the title, then the icon name, then the frame count, then the
        // position and size of each frame.
        if (!WorkspaceTitle.Equals(_workspace.Title))
            return true;

        if (!WorkspaceIconUri.GetLastSegment().Equals(_workspace.Icon))
            return true;

        if (Frames.Count != _workspace.Frames.Count)
            return true;

        // Equal counts alone are not enough. For example, if one of 3 frames is removed and a new
        // one is attached, both lists still hold 3 frames, but only 2 ids match, so 2 is not 3 and
        // the workspace counts as changed.
        var changed = CheckWorkspaceSetupFrameSizes();

        if (changed == -1 || changed != Frames.Count)
            return true;

        return false;
    }

    /// <summary>
    /// Check frame sizes
    /// </summary>
    /// <returns></returns>
    private int CheckWorkspaceSetupFrameSizes()
    {
        // Compares each edited frame with each stored frame that has the same Id. It returns -1 on
        // the first mismatch in row, column, height or width, and otherwise the number of matched
        // pairs.
        var compared = 0;
        
        foreach (var f1 in Frames)
        {
            foreach (var f2 in _workspace.Frames)
            {
                if (f1.Id != f2.Id)
                    continue;
                    
                if (f1.Row != f2.Row)
                    return -1;

                if (f1.Column != f2.Column)
                    return -1;

                if (f1.Height != f2.Height)
                    return -1;

                if (f1.Width != f2.Width)
                    return -1;
                    
                compared++;
            }
        }
            
        return compared;
    }
    
    
    private List<WorkspaceFrame> ConvertWorkspaceSetupFrames(List<IGridExFrame>? workspaceSetupFrames)
    {
        var workspaceFrames = new List<WorkspaceFrame>();

        // Only setup frame view models are converted. Frames whose attachable type has no
        // AttachableInfo are dropped.
        foreach (var frame in workspaceSetupFrames.OfType<WorkspaceSetupFrameViewModel>().ToList())
        {
            var attachableInfo =
                AttributeHelper.GetStaticProperty<AttachableInfo?>(frame.Attachable.ContentType, nameof(AttachableInfo));

            if (attachableInfo.HasValue == false)
                continue;

            // The frame's own filter and info are kept when set; otherwise fresh default instances
            // are created from the types that AttachableInfo names.
            workspaceFrames.Add(new WorkspaceFrame
            {
                Id = frame.Id,
                Row = frame.Row,
                Column = frame.Column,
                Height = frame.Height,
                Width = frame.Width,
                ContentType = attachableInfo.Value.WorkspaceFrameContentType,
                ContentFilter = frame.ContentFilter ?? GetContentFilter(attachableInfo.Value.WorkspaceFrameContentFilterType),
                ContentInfo = frame.ContentInfo ?? GetContentInfo(attachableInfo.Value.WorkspaceFrameContentInfoType)
            });
        }

        return workspaceFrames;
    }

    /// <summary>
    /// Get content filter
    /// </summary>
    /// <param name="contentFilterType"></param>
    /// <returns>WorkspaceFrameContentFilter</returns>
    private WorkspaceFrameContentFilter? GetContentFilter(Type? contentFilterType)
    {
        // A null type gives null; otherwise an instance is created with the type's parameterless
        // constructor.
        return contentFilterType == null ? null : (WorkspaceFrameContentFilter?) Activator.CreateInstance(contentFilterType);
    }

    /// <summary>
    /// Get content info
    /// </summary>
    /// <param name="contentInfoType"></param>
    /// <returns>WorkspaceFrameContentInfo</returns>
    private WorkspaceFrameContentInfo? GetContentInfo(Type? contentInfoType)
    {
        return contentInfoType == null ? null : (WorkspaceFrameContentInfo?) Activator.CreateInstance(contentInfoType);
    }

    /// <summary>
    /// Converting WorkspaceTemplateFrame to WorkspaceSetupFrame
    /// </summary>
    /// <param name="workspaceTemplateFrames"></param>
    /// <returns>List of WorkspaceSetupFrame</returns>
    private List<IGridExFrame> ConvertWorkspaceTemplateFrame(List<WorkspaceTemplateFrame> workspaceTemplateFrames)
    {
        var workspaceSetupFrames = new List<IGridExFrame>();

        foreach (var workspaceTemplateFrame in workspaceTemplateFrames)
        {
            // Template frames are skipped when their content type has no attachable info or no
            // matching attachable.
            var attachableInfos = AttributeHelper.GetAttachableInfos(workspaceTemplateFrame.ContentType);

            if (attachableInfos?.ContentType == null)
                continue;

            // No content info is passed here, so only a default attachable can match a template
            // frame.
            var gridAttachable = GetGridAttachable(attachableInfos.ContentType, null);

            if (gridAttachable == null)
                continue;

            var workspaceSetupFrame = new WorkspaceSetupFrameViewModel(new WorkspaceFrameViewModel(workspaceTemplateFrame))
            {
                Attachable = gridAttachable
            };

            workspaceSetupFrames.Add(workspaceSetupFrame);
        }

        return workspaceSetupFrames;
    }

    /// <summary>
    /// Converting WorkspaceFrame to WorkspaceSetupFrame
    /// </summary>
    /// <param name="workspaceFrames"></param>
    /// <returns>List of WorkspaceSetupFrame</returns>
    private List<IGridExFrame> ConvertWorkspaceFrames(List<WorkspaceFrame> workspaceFrames)
    {
        var workspaceSetupFrames = new List<IGridExFrame>();

        foreach (var workspaceFrame in workspaceFrames)
        {
            // Stored frames that cannot be matched are left out of Frames, so Save does not write
            // them back.
            var attachableInfos = AttributeHelper.GetAttachableInfos(workspaceFrame.ContentType);

            if (attachableInfos == null)
                continue;

            // Passing the frame's content info lets web view and queue frames match the attachable
            // carrying the same id.
            var gridAttachable = GetGridAttachable(attachableInfos.ContentType, workspaceFrame.ContentInfo);

            if (gridAttachable == null)
                continue;

            var workspaceSetupFrame = new WorkspaceSetupFrameViewModel(workspaceFrame, attachableInfos)
            {
                Attachable = gridAttachable
            };

            workspaceSetupFrames.Add(workspaceSetupFrame);
        }

        return workspaceSetupFrames;
    }

    /// <summary>
    /// Get WorkspaceSetupAttachableViewModel
    /// </summary>
    /// <param name="workspaceFrameType"></param>
    /// <param name="workspaceFrameContentInfo"></param>
    /// <returns>WorkspaceSetupAttachableViewModel</returns>
    private WorkspaceSetupAttachableViewModel? GetGridAttachable(Type? workspaceFrameType,
        WorkspaceFrameContentInfo? workspaceFrameContentInfo)
    {
        // Default attachables are tried first, matched by content type alone; SingleOrDefault
        // throws if two of them match.
        var gridAttachable = _defaultAttachables?.SingleOrDefault(attachable => attachable.ContentType == workspaceFrameType);

        if (gridAttachable != null)
            return gridAttachable;

        // A web view frame matches an attachable with the same content type and the same
        // WebViewId.
        if (workspaceFrameContentInfo is WebViewWorkspaceFrameContentInfo webViewWorkspaceFrameContentInfo)
            return _webViewAttachables?.SingleOrDefault(attachable =>
                attachable.ContentType == workspaceFrameType && ((WebViewWorkspaceFrameContentInfo) attachable.WorkspaceFrameContentInfo).WebViewId.Equals(webViewWorkspaceFrameContentInfo.WebViewId));

        // A queue frame matches an attachable with the same content type and the same QueueId.
        if (workspaceFrameContentInfo is QueueWorkspaceFrameContentInfo queueWorkspaceFrameContentInfo)
            return _queueAttachables?.SingleOrDefault(attachable =>
                attachable.ContentType == workspaceFrameType && ((QueueWorkspaceFrameContentInfo) attachable.WorkspaceFrameContentInfo).QueueId.Equals(queueWorkspaceFrameContentInfo.QueueId));

        // Any other content info with no default match yields null, and the caller skips that
        // frame.
        return null;
    }
    
    #region Methods
    protected override void Dispose(bool disposing)
    {
        // The guard runs the cleanup only once. The managed part releases all subscriptions and
        // ResetCommand, then clears the workspace and the frames. The base Dispose is called every
        // time.
        if (!_disposed)
        {
            if (disposing)
            {
                _cleanUp.Dispose();
                ResetCommand?.Dispose();

                _workspace = null!;
                Frames = null!;
            }
            _disposed = true;
        }

        base.Dispose(disposing);
    }

    #endregion
}
