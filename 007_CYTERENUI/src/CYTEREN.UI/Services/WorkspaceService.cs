/*
 * Holds the UI's workspaces as persisted Workspace models and as WorkspaceViewModels in a
 * DynamicData SourceList. It also publishes which workspace is selected. The constructor loads the
 * models from workspaces.xml, or from the custom file, or from the built-in templates, and starts
 * loading templates on a background task. InitializeWorkspacesAsync must run afterwards: it turns
 * the loaded models into view models, and that can select one of them. Add, delete and move keep
 * the view models' Position values contiguous. SaveWorkspaces drops models that no longer have a
 * view model, copies view-model state back into the models and writes them to XML.
 */
using System.Reactive.Subjects;
using System.Reflection;
using DynamicData;
using NLog;
using CYTEREN.Localization;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Models.WebViews;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Widgets.WebViews;
using CYTEREN.UI.ViewModels.Workspace;
using CYTEREN.Utils;
using Splat;
using SolvaRia.Utils.Utils;
using WebViewDisplayType = CYTEREN.UI.Services.WebViews.Models.WebViewDisplayType;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.Services;

/// <summary>
/// Service for communication of view models representing workspaces
/// </summary>
public class WorkspaceService : IWorkspaceService
{
    #region Private Member

    /// <summary>
    /// XML root element names handed to XmlUtils; the workspace root is used both for
    /// workspaces.xml and for the custom workspaces file.
    /// </summary>
    private const string XmlRootWorkspace = "Workspaces";
    private const string XmlRootWorkspaceTemplates = "WorkspaceTemplates";

    /// <summary>
    /// Resolved through GetBaseDirectoryWithArgument, whereas workspaces.xml is resolved through
    /// the settings path.
    /// </summary>
    private const string CustomWorkspacesFile = "customworkspaces.xml";
    private const string CustomWorkspaceTemplatesFile = "customworkspacetemplates.xml";

    /// <summary>
    /// Built-in templates whose frames tile a 24 by 24 grid. In the calls template, for example,
    /// Favorites covers rows 0 to 16 and columns 0 to 7, FunctionKeys covers rows 16 to 24 of those
    /// columns, and CallList covers columns 7 to 24. GetDefaultWorkspaces uses the array index as
    /// the Position and selects index 0, so reordering entries changes the default order and
    /// selection.
    /// </summary>
    private static readonly WorkspaceTemplate[] DefaultWorkspaceTemplates =
    {
        new()
        {
            // GetDefaultWorkspaces strips the "Template: " prefix by its length to get the
            // workspace title, so every entry must start with exactly this prefix.
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonCalls}",
            Description = $"{LocalizationResource.CommonFavorites}, {LocalizationResource.CommonCallList}, {LocalizationResource.CommonRedirection}",
            Icon = "telephone.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 16, Width = 7, WorkspaceFrameContentType = WorkspaceFrameContentType.Favorites },
                new() { Row = 16, Column = 0, Height = 8, Width = 7, WorkspaceFrameContentType = WorkspaceFrameContentType.FunctionKeys },
                new() { Row = 0, Column = 7, Height = 24, Width = 17, WorkspaceFrameContentType = WorkspaceFrameContentType.CallList },
            },
        },
        new()
        {
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonChat}",
            Description = $"{LocalizationResource.CommonChat}",
            Icon = "chat.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 24, Width = 24, WorkspaceFrameContentType = WorkspaceFrameContentType.Chat },
            },
        },
        new()
        {
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonMeetings}",
            Description = $"{LocalizationResource.CommonNeon}",
            Icon = "meeting.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 24, Width = 24, WorkspaceFrameContentType = WorkspaceFrameContentType.Neon },
            },
        },
        new()
        {
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonContacts}",
            Description = $"{LocalizationResource.CommonFavorites}, {LocalizationResource.CommonAddressBook}",
            Icon = "contacts.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 24, Width = 7, WorkspaceFrameContentType = WorkspaceFrameContentType.Favorites },
                new() { Row = 0, Column = 7, Height = 24, Width = 17, WorkspaceFrameContentType = WorkspaceFrameContentType.AddressBook },
            },
        },
        new()
        {
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonOverview}",
            Description = $"{LocalizationResource.CommonFavorites}, {LocalizationResource.CommonCallList}, {LocalizationResource.CommonGroups}, {LocalizationResource.AlwaysRedirectsTitle}, {LocalizationResource.CommonFunctionKeys}, {LocalizationResource.CommonConferences}, {LocalizationResource.CommonFmcPhones}",
            Icon = "overview.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 16, Width = 7, WorkspaceFrameContentType = WorkspaceFrameContentType.Favorites },
                new() { Row = 0, Column = 7, Height = 16, Width = 11, WorkspaceFrameContentType = WorkspaceFrameContentType.CallList },
                new() { Row = 0, Column = 18, Height = 9, Width = 6, WorkspaceFrameContentType = WorkspaceFrameContentType.Groups },
                new() { Row = 9, Column = 18, Height = 7, Width = 6, WorkspaceFrameContentType = WorkspaceFrameContentType.AlwaysRedirects },
                new() { Row = 16, Column = 0, Height = 8, Width = 7, WorkspaceFrameContentType = WorkspaceFrameContentType.FunctionKeys },
                new() { Row = 16, Column = 7, Height = 8, Width = 11, WorkspaceFrameContentType = WorkspaceFrameContentType.Conferences },
                new() { Row = 16, Column = 18, Height = 8, Width = 6, WorkspaceFrameContentType = WorkspaceFrameContentType.FmcPhones },
            },
        },
        new()
        {
            Name = $"{LocalizationResource.CommonTemplate}: {LocalizationResource.CommonLists}",
            Description = $"{LocalizationResource.CommonCallList}, {LocalizationResource.CommonVoicemailList}, {LocalizationResource.CommonFaxList}",
            Icon = "list.svg",
            IsDefault = true,
            WorkspaceTemplateFrames = new List<WorkspaceTemplateFrame>
            {
                new() { Row = 0, Column = 0, Height = 13, Width = 24, WorkspaceFrameContentType = WorkspaceFrameContentType.CallList },
                new() { Row = 13, Column = 0, Height = 11, Width = 12, WorkspaceFrameContentType = WorkspaceFrameContentType.VoiceList },
                new() { Row = 13, Column = 12, Height = 11, Width = 12, WorkspaceFrameContentType = WorkspaceFrameContentType.FaxList },
            },
        },
    };

    /// <summary>
    /// Taken from Splat when not injected. IsWebViewValid uses it inside a try block, so a failed
    /// lookup is logged and the web view frame is skipped.
    /// </summary>
    private readonly IWebViewService? _webViewService;

    /// <summary>
    /// Persistence models. They are filled at construction, turned into view models by
    /// ConvertWorkspaces and updated from the view models on save. Deleted view models keep their
    /// model here until SaveWorkspaces runs.
    /// </summary>
    private readonly List<Workspace> _workspaces;

    private readonly ILogger _logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Buffer size 1 lets a subscriber that attaches after a selection still receive the latest
    /// selected workspace.
    /// </summary>
    private readonly ISubject<WorkspaceViewModel> _selectedWorkspaceChanged = new ReplaySubject<WorkspaceViewModel>(1);

    private readonly SourceList<WorkspaceViewModel> _workspaceViewModels;
    private readonly SourceList<WorkspaceSetupAttachableViewModel> _workspaceSetupAttachableViewModels;

    private WorkspaceViewModel? _selectedWorkspace;

    #endregion

    #region Construction

    /// <summary>
    /// With null arguments, the web view service comes from Splat and the attachables are found by
    /// reflection. LoadWorkspaces fills _workspaces synchronously. LoadWorkspaceTemplates only
    /// starts a task, so WorkspaceTemplates can still be null when the constructor returns.
    /// </summary>
    public WorkspaceService(
        IEnumerable<WorkspaceSetupAttachableViewModel>? attachable = default,
        IWebViewService? webViewService = default)
    {
        _webViewService = webViewService ?? Locator.Current.GetService<IWebViewService>();

        _workspaces = new List<Workspace>();
        _workspaceViewModels = new SourceList<WorkspaceViewModel>();
        _workspaceSetupAttachableViewModels = new SourceList<WorkspaceSetupAttachableViewModel>();

        LoadWorkspaces();
        LoadWorkspaceTemplates();
        SetAttachables(attachable);
    }

    #endregion

    #region Properties

    public WorkspaceViewModel? SelectedWorkspace
    {
        get => _selectedWorkspace;
        // The equality check keeps repeated assignments from emitting again. Assigning null pushes
        // null to subscribers, which happens when the last workspace is deleted.
        private set
        {
            if (_selectedWorkspace == value)
                return;

            _selectedWorkspace = value;
            _selectedWorkspaceChanged.OnNext(value!);
        }
    }

    /// <summary>
    /// Set from the background task started in the constructor and null until that task finishes.
    /// </summary>
    public List<WorkspaceTemplate>? WorkspaceTemplates { get; set; }

    public IObservable<WorkspaceViewModel> SelectedWorkspaceChanged => _selectedWorkspaceChanged;

    #endregion

    #region Methods

    public IObservable<IChangeSet<WorkspaceViewModel>> Connect() => _workspaceViewModels.Connect();

    public IObservable<IChangeSet<WorkspaceSetupAttachableViewModel>> ConnectAttachable() => _workspaceSetupAttachableViewModels.Connect();

    /// <summary>
    /// The AddRange runs on a thread-pool thread. Without an argument the view models are built
    /// from _workspaces, and any model flagged Selected becomes the selected workspace during
    /// conversion.
    /// </summary>
    public async Task InitializeWorkspacesAsync(IEnumerable<WorkspaceViewModel>? workspaces = default) => await Task.Run(() => { _workspaceViewModels.AddRange(workspaces ?? ConvertWorkspaces()); });

    /// <summary>
    /// Null is ignored. The Selected flags are updated before the property is assigned, so
    /// observers of SelectedWorkspaceChanged see consistent flags.
    /// </summary>
    public void SetSelectedWorkspace(WorkspaceViewModel? workspace)
    {
        if (workspace is null)
            return;

        SetSelectedProperty(workspace);
        SelectedWorkspace = workspace;
    }

    /// <summary>
    /// An unknown id resolves to null and leaves the selection unchanged.
    /// </summary>
    public void SetSelectedWorkspace(string workspaceId)
    {
        var workspace = SearchWorkspaceViewModel(workspaceId);

        SetSelectedWorkspace(workspace);
    }

    /// <summary>
    /// The new workspace is not added to the list; the caller must pass it to AddWorkspace for it
    /// to appear and be saved.
    /// </summary>
    public WorkspaceViewModel CreateWorkspace() =>
        new(new Workspace { Title = LocalizationResource.DefaultWorkspaceTitle }, new List<WorkspaceFrameViewModel>());

    /// <summary>
    /// Appends at the end: the Position equals the count before the add. With workspaces at 0, 1
    /// and 2, the new one gets 3.
    /// </summary>
    public void AddWorkspace(WorkspaceViewModel workspaceViewModel)
    {
        workspaceViewModel.Position = _workspaceViewModels.Count;
        _workspaceViewModels.Add(workspaceViewModel);
    }

    /// <summary>
    /// Closes the gap left by the removal: deleting Position 1 out of 0 to 3 moves 2 and 3 down to
    /// 1 and 2. If the deleted workspace was selected, the first item in list order is selected, or
    /// the selection becomes null if the list is empty.
    /// </summary>
    public void DeleteWorkspace(WorkspaceViewModel workspaceViewModel)
    {
        _workspaceViewModels.Remove(workspaceViewModel);
        ReducePositionsFrom(workspaceViewModel.Position);

        if (workspaceViewModel.Selected)
            SetSelectedWorkspace();
    }

    /// <summary>
    /// Swaps with the neighbour. Moving Left from 2 targets 1, and the workspace at 1 takes 2. A
    /// target outside 0 to Count-1 returns with nothing changed. If two workspaces share the target
    /// position, SingleOrDefault throws and FixPositions renumbers everything by list order.
    /// </summary>
    public void MovePosition(WorkspaceViewModel workspaceViewModel, WorkspaceMoveDirection workspaceMoveDirection)
    {
        var currentPosition = workspaceViewModel.Position;
        var newPosition = workspaceMoveDirection == WorkspaceMoveDirection.Left ? currentPosition - 1 : currentPosition + 1;

        try
        {
            var otherWorkspace = _workspaceViewModels.Items.SingleOrDefault(x => x.Position == newPosition);

            if (newPosition < 0 || newPosition >= _workspaceViewModels.Count)
                return;

            workspaceViewModel.Position = newPosition;

            if (otherWorkspace is null)
                return;

            otherWorkspace.Position = currentPosition;
        }
        catch (InvalidOperationException)
        {
            FixPositions();
        }
    }

    /// <summary>
    /// SingleOrDefault throws InvalidOperationException when more than one view model has this id.
    /// </summary>
    public WorkspaceViewModel? SearchWorkspaceViewModel(string workspaceId) => _workspaceViewModels.Items.SingleOrDefault(workspace => workspace.Id.Equals(workspaceId));

    /// <summary>
    /// Matches only the exact runtime type, so subclasses of T are not returned. Frames without
    /// content are skipped. Workspaces and frames are visited in list order.
    /// </summary>
    public IEnumerable<T> SearchWidgets<T>() where T : class
    {
        var contents = new List<T>();

        foreach (var workspace in _workspaceViewModels.Items)
        foreach (var workspaceFrame in workspace.WorkspaceFrames)
        {
            var content = workspaceFrame.Content;

            if (content is null || content.GetType() != typeof(T))
                continue;

            var workspaceContent = content as T;

            contents.Add(workspaceContent!);
        }

        return contents;
    }

    /// <summary>
    /// The action runs at most once and only when a widget of exactly type T exists in some frame.
    /// </summary>
    public void InvokeOnFirst<T>(Action<T>? action)
    {
        var content = SearchFirstWidget<T>();

        if (content is null)
            return;

        action?.Invoke(content);
    }

    /// <summary>
    /// Clears IsActive on every attachable entry exposed through ConnectAttachable.
    /// </summary>
    public void ResetAttachableActiveState()
    {
        foreach (var item in _workspaceSetupAttachableViewModels.Items)
            item.IsActive = false;
    }

    /// <summary>
    /// Obsolete models must be removed before the conversion, or deleted workspaces would be
    /// written again. Any exception is logged and swallowed, so a failed save leaves the file
    /// unwritten without telling the caller.
    /// </summary>
    public void SaveWorkspaces()
    {
        try
        {
            RemoveObsoleteWorkspaces();
            ConvertWorkspaceViewModel();

            XmlUtils.SaveXmlFile(CommonUtils.GetCombinedSettingsPath("workspaces.xml"), _workspaces.ToList(), XmlRootWorkspace);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Fallback chain: when workspaces.xml yields null, the custom file is read, and
    /// GetCustomWorkspaces turns a null result into an empty list. Either way, an empty result
    /// falls back to the defaults. Positions are then validated before the models are stored.
    /// </summary>
    private void LoadWorkspaces()
    {
        var workspaces = XmlUtils.LoadXmlFile<List<Workspace>>(CommonUtils.GetCombinedSettingsPath("workspaces.xml"), null, XmlRootWorkspace) ?? GetCustomWorkspaces();

        if (workspaces is null || !workspaces.Any())
            workspaces = GetDefaultWorkspaces();

        ValidatePositions(workspaces);

        _workspaces.AddRange(workspaces);
    }

    /// <summary>
    /// Fire-and-forget: the returned task is discarded, so exceptions inside it are not seen by the
    /// constructor.
    /// </summary>
    private void LoadWorkspaceTemplates() => Task.Run(()
        =>
    {
        // Custom templates are appended after the built-in ones, so the defaults always come
        // first.
        var customWorkspaceTemplates = XmlUtils.LoadXmlFile<List<WorkspaceTemplate>>(CommonUtils.GetBaseDirectoryWithArgument(CustomWorkspaceTemplatesFile), null, XmlRootWorkspaceTemplates);
        var workspaceTemplates = DefaultWorkspaceTemplates.ToList();

        if (customWorkspaceTemplates is not null)
            workspaceTemplates.AddRange(customWorkspaceTemplates);

        WorkspaceTemplates = workspaceTemplates;
    });

    /// <summary>
    /// Picks the first view model in list order, which is not necessarily Position 0, or clears the
    /// selection when the list is empty.
    /// </summary>
    private void SetSelectedWorkspace()
    {
        if (_workspaceViewModels.Items.Any())
        {
            var workspace = _workspaceViewModels.Items.FirstOrDefault();
            SetSelectedWorkspace(workspace);
        }
        else
        {
            SelectedWorkspace = null;
        }
    }

    /// <summary>
    /// Compares exact runtime types, so a subclass of widgetType does not match. Returns null when
    /// no frame holds such content.
    /// </summary>
    private IContent? SearchFirstWidget(Type widgetType)
    {
        IContent? content = null;

        foreach (var workspace in _workspaceViewModels.Items)
        foreach (var workspaceFrame in workspace.WorkspaceFrames)
        {
            var workspaceContent = workspaceFrame.Content;

            if (workspaceContent is null || workspaceContent.GetType() != widgetType)
                continue;

            content = workspaceContent;
            break;
        }

        return content;
    }

    private T? SearchFirstWidget<T>() => (T?)SearchFirstWidget(typeof(T));

    /// <summary>
    /// Injected attachables take precedence; otherwise GetAttachable scans the executing assembly.
    /// </summary>
    private void SetAttachables(IEnumerable<WorkspaceSetupAttachableViewModel>? attachable) => _workspaceSetupAttachableViewModels.AddRange(attachable ?? GetAttachable());

    /// <summary>
    /// For each template, the title is the Name minus the prefix, so "Template: Calls" gives
    /// "Calls". Each workspace gets a fresh Id from GetBase64EncodedGuid, the template index as its
    /// Position, copies of the template's frame geometry and content type, and Selected true only
    /// for index 0.
    /// </summary>
    private List<Workspace> GetDefaultWorkspaces()
    {
        var workspaces = new List<Workspace>();
        var templatePrefixLength = $"{LocalizationResource.CommonTemplate}: ".Length;

        for (var i = 0; i < DefaultWorkspaceTemplates.Length; i++)
        {
            var workspaceTemplate = DefaultWorkspaceTemplates[i];
            var setSelected = i == 0;
            var workspaceTitle = workspaceTemplate.Name[templatePrefixLength..];
            var workspaceFrames = workspaceTemplate.WorkspaceTemplateFrames.Select(x => new WorkspaceFrame
            {
                Row = x.Row,
                Column = x.Column,
                Height = x.Height,
                Width = x.Width,
                WorkspaceFrameContentType = x.WorkspaceFrameContentType,
            }).ToList();

            workspaces.Add(new Workspace
            {
                Id = CommonUtils.GetBase64EncodedGuid(),
                Title = workspaceTitle,
                Icon = workspaceTemplate.Icon,
                Position = i,
                Selected = setSelected,
                Frames = workspaceFrames,
            });
        }

        return workspaces;
    }

    /// <summary>
    /// Never returns null, because a missing result becomes an empty list.
    /// </summary>
    private List<Workspace>? GetCustomWorkspaces() => XmlUtils.LoadXmlFile<List<Workspace>>(CommonUtils.GetBaseDirectoryWithArgument(CustomWorkspacesFile), null, XmlRootWorkspace) ?? new List<Workspace>();

    /// <summary>
    /// Positions are kept only when none is -1 and all are distinct. Otherwise they are renumbered
    /// by list order, so [0, 2, 2] becomes [0, 1, 2]. Distinct values with gaps, such as [0, 5],
    /// pass unchanged.
    /// </summary>
    private void ValidatePositions(List<Workspace> workspaces)
    {
        var positions = workspaces.Select(workspace => workspace.Position).ToList();
        var workspacesCount = workspaces.Count;

        if (IsPositionDefined(positions) && IsPositionUniq(positions, workspacesCount))
            return;

        for (var i = 0; i < workspaces.Count; i++)
            workspaces[i].Position = i;
    }

    /// <summary>
    /// Shifts every view model after the removed slot down by one, keeping positions contiguous.
    /// </summary>
    private void ReducePositionsFrom(int startPosition)
    {
        var workspaces = _workspaceViewModels.Items.ToList();

        foreach (var workspace in workspaces.Where(x => x.Position > startPosition))
            workspace.Position--;
    }

    /// <summary>
    /// -1 marks an undefined position.
    /// </summary>
    private bool IsPositionDefined(IEnumerable<int> workspacesPositions) => workspacesPositions.All(position => position != -1);

    private bool IsPositionUniq(IEnumerable<int> workspacesPositions, int countWorkspaces) => workspacesPositions.Distinct().Count() == countWorkspaces;

    /// <summary>
    /// Renumbers by list order inside a single Edit, so subscribers get one change set instead of
    /// one per item.
    /// </summary>
    private void FixPositions()
    {
        _workspaceViewModels.Edit(innerList =>
        {
            for (int i = innerList.Count, j = 0; j < i; j++)
                innerList[j].Position = j;
        });
    }

    /// <summary>
    /// Frames for which CreateWorkspaceFrame returns null are dropped, so invalid web views
    /// disappear from the view model. Each model flagged Selected is selected as it is converted.
    /// </summary>
    private IEnumerable<WorkspaceViewModel> ConvertWorkspaces()
    {
        var workspaces = new List<WorkspaceViewModel>();

        _workspaces.ForEach(workspace =>
        {
            var workspaceFrames = workspace.Frames.Select(CreateWorkspaceFrame).Where(workspaceFrame => workspaceFrame is not null).ToList();
            var workspaceViewModel = new WorkspaceViewModel(workspace, workspaceFrames!);

            if (workspaceViewModel.Selected)
                SetSelectedWorkspace(workspaceViewModel);

            workspaces.Add(workspaceViewModel);
        });

        return workspaces;
    }

    /// <summary>
    /// Every non-interface type in the executing assembly that implements IContent becomes an
    /// attachable entry, except the types filtered out by IsBaseClass.
    /// </summary>
    private IEnumerable<WorkspaceSetupAttachableViewModel> GetAttachable() => Assembly.GetExecutingAssembly().GetTypes().Where(IsTypeAttachable).Select(
        contentType => new WorkspaceSetupAttachableViewModel(contentType));

    private bool IsTypeAttachable(Type type)
    {
        if (type.IsInterface)
            return false;

        if (!typeof(IContent).IsAssignableFrom(type))
            return false;

        if (IsBaseClass(type))
            return false;

        return true;
    }

    /// <summary>
    /// Excludes these three view model types and every type derived from them from the attachable
    /// list.
    /// </summary>
    private bool IsBaseClass(Type type) => typeof(WebViewUrlViewModel).IsAssignableFrom(type) || typeof(WebViewDoorCameraViewModel).IsAssignableFrom(type) || typeof(ViewModels.Widgets.Queue.QueueViewModel).IsAssignableFrom(type);

    /// <summary>
    /// Copies each view model's title, position, selection and frames into the matching model,
    /// creating the model when its id is new. Frames are replaced wholesale, and each frame's
    /// filter and info are taken from the live content.
    /// </summary>
    private void ConvertWorkspaceViewModel()
    {
        foreach (var workspaceViewModel in _workspaceViewModels.Items)
        {
            var workspace = FindOrAddWorkspace(workspaceViewModel?.Id);

            if (workspace is null || workspaceViewModel is null)
                continue;

            workspace.Title = workspaceViewModel.Title;
            workspace.Position = workspaceViewModel.Position;
            workspace.Selected = workspaceViewModel.Selected;
            workspace.Frames.Clear();
            workspace.Frames.AddRange(
                from workspaceFrameViewModel in workspaceViewModel.WorkspaceFrames
                select new WorkspaceFrame
                {
                    Id = workspaceFrameViewModel.Id,
                    Row = workspaceFrameViewModel.Row,
                    Column = workspaceFrameViewModel.Column,
                    Height = workspaceFrameViewModel.Height,
                    Width = workspaceFrameViewModel.Width,
                    WorkspaceFrameContentType = workspaceFrameViewModel.WorkspaceFrameContentType,
                    WorkspaceFrameContentFilter = TryGetContentFilter(workspaceFrameViewModel.Content),
                    WorkspaceFrameContentInfo = TryGetContentInfo(workspaceFrameViewModel.Content),
                });
        }
    }

    /// <summary>
    /// Removes every model whose Id matches no current view model.
    /// </summary>
    private void RemoveObsoleteWorkspaces()
    {
        _workspaces.RemoveAll(workspace => _workspaceViewModels.Items.All(workspaceViewModel => workspaceViewModel.Id != workspace.Id));
    }

    /// <summary>
    /// When more than one model has this id, SingleOrDefault throws. The exception is logged and
    /// null is returned, so that view model is skipped on save.
    /// </summary>
    private Workspace? FindOrAddWorkspace(string? id)
    {
        try
        {
            var workspace = _workspaces.SingleOrDefault(x => x.Id.Equals(id));

            if (workspace is not null)
                return workspace;

            workspace = new Workspace { Id = id! };
            _workspaces.Add(workspace);

            return workspace;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return null;
    }

    /// <summary>
    /// Only content implementing IContentFilter contributes a filter; anything else saves null.
    /// </summary>
    private WorkspaceFrameContentFilter? TryGetContentFilter(IContent? content)
    {
        if (content is IContentFilter contentFilter)
            return contentFilter.FilterViewModel?.WorkspaceFrameContentFilter;

        return null;
    }

    /// <summary>
    /// Only content implementing IContentInfo contributes info; anything else saves null.
    /// </summary>
    private WorkspaceFrameContentInfo? TryGetContentInfo(IContent? content)
    {
        if (content is IContentInfo contentInfo)
            return contentInfo.ContentInfo?.WorkspaceFrameContentInfo;

        return null;
    }

    /// <summary>
    /// Web view frames are kept only when IsWebViewValid accepts them, and they take the web view's
    /// title. Queue frames expect a QueueWorkspaceFrameContentInfo and take the queue name. Every
    /// other type is built without a title.
    /// </summary>
    private WorkspaceFrameViewModel? CreateWorkspaceFrame(WorkspaceFrame workspaceFrame)
    {
        var contentType = workspaceFrame.WorkspaceFrameContentType;

        switch (contentType)
        {
            case WorkspaceFrameContentType.WebView:
            case WorkspaceFrameContentType.WebViewFullScreen:
                if (!IsWebViewValid(workspaceFrame, out var webView) || webView is null)
                    return null;

                return new WorkspaceFrameViewModel(workspaceFrame, webView.Title);

            case WorkspaceFrameContentType.Queue:
                var queueWorkspaceFrameInfo = (QueueWorkspaceFrameContentInfo)workspaceFrame.WorkspaceFrameContentInfo!;

                return new WorkspaceFrameViewModel(workspaceFrame, queueWorkspaceFrameInfo.QueueName);

            default:
                return new WorkspaceFrameViewModel(workspaceFrame);
        }
    }

    /// <summary>
    /// Accepts the frame only when the service returns a web view with the same Id and the Widget
    /// display type. A failed cast or a lookup exception is logged and gives false.
    /// </summary>
    private bool IsWebViewValid(WorkspaceFrame workspaceFrame, out WebView? webView)
    {
        webView = null;

        try
        {
            var webViewWorkspaceFrameInfo = (WebViewWorkspaceFrameContentInfo)workspaceFrame.WorkspaceFrameContentInfo!;
            var webViewId = webViewWorkspaceFrameInfo.WebViewId;

            webView = _webViewService!.Get<WebView>(webViewId);

            return webView is not null && webView.Id.Equals(webViewId) && webView.DisplayType == WebViewDisplayType.Widget;
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }

        return false;
    }

    /// <summary>
    /// Clears Selected on every listed view model and then sets it on the given one. The given one
    /// is flagged even if it is not in the list.
    /// </summary>
    private void SetSelectedProperty(WorkspaceViewModel workspace)
    {
        foreach (var workspaceViewModel in _workspaceViewModels.Items)
            workspaceViewModel.Selected = false;

        workspace.Selected = true;
    }

    #endregion
}
