using NLog;
using Splat;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Workspaces;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.Various;
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;
using System;
using System.IO;
using System.Reactive.Linq;
using CYTEREN.Utils.Extensions;
using System.Reactive.Disposables;

namespace CYTEREN.UI.ViewModels.Workspaces
{
    /// <summary>
    /// Represents the view model for a workspace frame, managing its content, layout properties,
    /// and interaction with the backend services. This view model is used to create, configure,
    /// and dispose of workspace frames within the application.
    /// </summary>
    /// <remarks>
    /// The `WorkspaceFrameViewModel` class encapsulates the state and behaviors associated
    /// with a workspace frame, supporting dynamic layout re-arrangement, content initialization,
    /// and resource management. It provides multiple constructors to handle scenarios ranging
    /// from loading configurations at startup to creating default workspace frames dynamically.
    /// </remarks>
    public class WorkspaceFrameViewModel : DisposableReactiveObject, IWorkspaceFrame
    {
        private readonly IContentFilterFactory _contentFilterFactory;
        private bool _disposed;
        private WorkspaceFrameContentFilter? _workspaceFrameContentFilter;
        public string? Title { get; private set; }
        public Uri? IconUri { get; private set; }
        public AttachableType AttachableType { get; private set; }
        public string Id { get; }
        public int Row { get; }
        public int Column { get; }
        public int Height { get; }
        public int Width { get; }
        public int DefaultHeight { get; private set; }
        public int DefaultWidth { get; private set; }
        public int MinimalHeight { get; private set; }
        public int MinimalWidth { get; private set; }
        public IContent? Content { get; private set; }
        public Type? ContentType { get; private set; }
        public WorkspaceFrameContentType WorkspaceFrameContentType { get; private set; }
        public WorkspaceFrameContentInfo? WorkspaceFrameContentInfo { get; private set; }
        /// <summary>
        /// Every public constructor chains here, so the filter factory is set before Initialize
        /// runs. If none is passed, it is resolved from the Splat locator.
        /// </summary>
        private WorkspaceFrameViewModel(IContentFilterFactory? contentFilterFactory = null)
        {
            _contentFilterFactory = contentFilterFactory ?? Splat.Locator.Current.GetService<IContentFilterFactory>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceFrameViewModel"/> class.
        /// </summary>
        /// <param name="workspaceFrame">The frame configuration.</param>
        /// <param name="title">The UI frame title.</param>
        /// <param name="contentFilterFactory">The optional content filter factory.</param>
        /// <remarks>
        /// This constructor is used when creating a new workspace frame by the user via the UI.
        /// It preserves the specified ID and dimensions.
        /// </remarks>
        public WorkspaceFrameViewModel(WorkspaceFrame workspaceFrame, string? title = null, IContentFilterFactory? contentFilterFactory = null)
            : this(contentFilterFactory)
        {
            // The stored filter and info are set before Initialize. SetContentFilter and
            // SetContentInfo use ??=, so they keep these values instead of creating defaults.
            _workspaceFrameContentFilter = workspaceFrame.ContentFilter;
            WorkspaceFrameContentInfo = workspaceFrame.ContentInfo;
            Id = string.IsNullOrEmpty(workspaceFrame.Id) ? CommonUtils.GetBase64EncodedGuid() : workspaceFrame.Id;
            // Set before Initialize because SetTitle only fills the title while it is still null.
            Title = title;
            Row = workspaceFrame.Row;
            Column = workspaceFrame.Column;
            Height = workspaceFrame.Height;
            Width = workspaceFrame.Width;
            // If Initialize finds an AttachableInfo, SetContentOptions overwrites this with the
            // attribute's content type.
            WorkspaceFrameContentType = workspaceFrame.ContentType;
            Initialize(workspaceFrame.ContentType);
        }


        
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceFrameViewModel"/> class.
        /// </summary>
        /// <param name="workspaceTemplateFrame">The workspace frame template.</param>
        /// <param name="contentFilterFactory">The optional content filter factory.</param>
        /// <remarks>
        /// This constructor is used when deploying a workspace template via the UI,
        /// which might be a modified version of an originally loaded configuration.
        /// It assigns a new unique ID while preserving geometry from the template.
        /// </remarks>
        public WorkspaceFrameViewModel(WorkspaceTemplateFrame workspaceTemplateFrame, IContentFilterFactory? contentFilterFactory = null)
            : this(contentFilterFactory)
        {
            // Always a new Id. No filter or info is carried over, so Initialize creates default
            // instances when the attribute names their types.
            Id = CommonUtils.GetBase64EncodedGuid();
            Row = workspaceTemplateFrame.Row;
            Column = workspaceTemplateFrame.Column;
            Height = workspaceTemplateFrame.Height;
            Width = workspaceTemplateFrame.Width;
            WorkspaceFrameContentType = workspaceTemplateFrame.ContentType;
            Initialize(workspaceTemplateFrame.ContentType);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceFrameViewModel"/> class.
        /// </summary>
        /// <param name="workspaceSetupFrame">The workspace setup frame.</param>
        /// <param name="contentFilterFactory">The optional content filter factory.</param>
        /// <remarks>
        /// This constructor is used when a frame is attached/created from the
        /// expanded workspace setup dialog drop menu, requiring exact preservation of
        /// all identity, geometry, filtering, and attachment settings.
        /// </remarks>
        public WorkspaceFrameViewModel(WorkspaceSetupFrameViewModel workspaceSetupFrame, IContentFilterFactory? contentFilterFactory = null)
            : this(contentFilterFactory)
        {
            // This path calls the Type overload of Initialize, which leaves title, icon and
            // attachable type as copied here. WorkspaceFrameContentType is set only if content and
            // a static AttachableInfo are both found; otherwise it keeps its default.
            _workspaceFrameContentFilter = workspaceSetupFrame.ContentFilter;
            WorkspaceFrameContentInfo = workspaceSetupFrame.ContentInfo;
            Id = workspaceSetupFrame.Id;
            Title = workspaceSetupFrame.Title;
            IconUri = workspaceSetupFrame.IconUri;
            AttachableType = workspaceSetupFrame.AttachableType;
            Row = workspaceSetupFrame.Row;
            Column = workspaceSetupFrame.Column;
            Height = workspaceSetupFrame.Height;
            Width = workspaceSetupFrame.Width;
            ContentType = workspaceSetupFrame.ContentType;
            Initialize(workspaceSetupFrame.ContentType);
        }

        /// <summary>
        /// Initializes the content for this workspace frame based on the specified content type,
        /// retrieving content options from AttachableInfoAttribute when needed.
        /// </summary>
        private void Initialize(WorkspaceFrameContentType workspaceFrameContentType)
        {
            // Any early return leaves Content and ContentType null and keeps the current title,
            // icon and sizes. Content must be resolved before SetContentOptions, because the
            // filter and info steps cast Content.
            AttachableInfos? attachableInfos = AttributeHelper.GetAttachableInfos(workspaceFrameContentType);
            Type? contentType = attachableInfos?.ContentType;
            if (contentType == null)
            {
                return;
            }

            AttachableInfo? attachableInfo = attachableInfos!.AttachableInfo;
            if (attachableInfo == null)
            {
                return;
            }

            if (!TrySetContent(contentType))
            {
                return;
            }

            // ContentType is assigned only once content has actually been resolved.
            ContentType = contentType;
            SetTitle(attachableInfo.Value);
            SetIconUri(attachableInfo.Value);
            SetAttachableType(attachableInfo.Value);
            SetContentOptions(attachableInfo.Value);
            SetContentSizes(attachableInfo.Value);
        }

        /// <summary>
        /// Initializes this workspace frame with the specified content type,
        /// using default AttachableInfoAttribute values.
        /// </summary>
        private void Initialize(Type contentType)
        {
            // Content comes first. AttachableInfo is then read from a static property of that name
            // on the content type.
            if (!TrySetContent(contentType))
            {
                return;
            }

            AttachableInfo? attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, nameof(AttachableInfo));
            if (attachableInfo is null)
            {
                return;
            }

            SetContentOptions(attachableInfo.Value);
            SetContentSizes(attachableInfo.Value);
        }

        /// <summary>
        /// Resolves and sets this frame's content from the service provider.
        /// </summary>
        /// <param name="contentType">The content type to resolve.</param>
        /// <returns>True if content was successfully resolved; otherwise false.</returns>
        private bool TrySetContent(Type contentType)
        {
            // If the locator returns null or an object that is not IContent, this returns false
            // and Content is left unchanged.
            if (Splat.Locator.Current.GetService(contentType) is not IContent content)
            {
                return false;
            }

            Content = content;
            return true;
        }

        private void SetTitle(AttachableInfo attachableInfo)
        {
            Title ??= attachableInfo.Title;
        }

        private void SetIconUri(AttachableInfo attachableInfo)
        {
            // Precedence: an icon already set, then the attribute's IconUri, then an image looked
            // up by name and category.
            IconUri ??= attachableInfo.IconUri ?? ImageManager.GetImageUri(attachableInfo.IconName, attachableInfo.ImageCategory);
        }

        private void SetAttachableType(AttachableInfo attachableInfo)
        {
            AttachableType = attachableInfo.AttachableType;
        }

        /// <summary>
        /// The content type is set first. Filter and info then attach their view models to the
        /// already resolved Content.
        /// </summary>
        private void SetContentOptions(AttachableInfo attachableInfo)
        {
            SetWorkspaceFrameContentType(attachableInfo.WorkspaceFrameContentType);
            SetContentFilter(attachableInfo);
            SetContentInfo(attachableInfo);
        }

        private void SetWorkspaceFrameContentType(WorkspaceFrameContentType workspaceFrameContentType)
        {
            WorkspaceFrameContentType = workspaceFrameContentType;
        }

        private void SetContentFilter(AttachableInfo attachableInfo)
        {
            if (attachableInfo.WorkspaceFrameContentFilterType is null)
            {
                return;
            }

            // The filter type must carry WorkspaceFrameContentFilterAttribute, because its
            // FilterType selects the view model that the factory builds.
            WorkspaceFrameContentFilterAttribute? workspaceFrameContentFilterAttribute = AttributeHelper.GetCustomAttribute<WorkspaceFrameContentFilterAttribute>(attachableInfo.WorkspaceFrameContentFilterType);

            // A filter restored from a saved frame is kept. Otherwise a new one is built with the
            // filter type's parameterless constructor.
            _workspaceFrameContentFilter ??= (WorkspaceFrameContentFilter)Activator.CreateInstance(attachableInfo.WorkspaceFrameContentFilterType)!;

            ContentFilterViewModel? viewModel = _contentFilterFactory.Create<ContentFilterViewModel>(workspaceFrameContentFilterAttribute!.FilterType, _workspaceFrameContentFilter);

            // If the factory returns null, the content keeps its existing FilterViewModel.
            // Otherwise Content must implement IContentFilter.
            if (viewModel is null)
            {
                return;
            }

            ((IContentFilter)Content!).FilterViewModel = viewModel;
        }

        private void SetContentInfo(AttachableInfo attachableInfo)
        {
            if (attachableInfo.WorkspaceFrameContentInfoType is null)
            {
                return;
            }

            WorkspaceFrameContentInfoAttribute? workspaceFrameContentInfoAttribute = AttributeHelper.GetCustomAttribute<WorkspaceFrameContentInfoAttribute>(attachableInfo.WorkspaceFrameContentInfoType);

            // A restored info object is kept. Otherwise a new one is built from the attribute's
            // info type.
            WorkspaceFrameContentInfo ??= (WorkspaceFrameContentInfo)Activator.CreateInstance(attachableInfo.WorkspaceFrameContentInfoType);

            // Unlike the filter, the attribute is optional here. Without it, the info type itself
            // is instantiated.
            Type? type = workspaceFrameContentInfoAttribute?.InfoType ?? attachableInfo.WorkspaceFrameContentInfoType;

            // The chosen type needs a constructor that takes the WorkspaceFrameContentInfo. If the
            // result is not a ContentInfo, nothing is assigned. Otherwise Content must implement
            // IContentInfo.
            if (Activator.CreateInstance(type, WorkspaceFrameContentInfo) is not ContentInfo contentInfo)
            {
                return;
            }

            ((IContentInfo)Content!).ContentInfo = contentInfo!;
        }

        /// <summary>
        /// Only the default and minimal sizes come from the attribute. Row, Column, Height and
        /// Width keep the values from the constructor.
        /// </summary>
        private void SetContentSizes(AttachableInfo attachableInfo)
        {
            DefaultHeight = attachableInfo.DefaultHeight;
            DefaultWidth = attachableInfo.DefaultWidth;
            MinimalHeight = attachableInfo.MinimalHeight;
            MinimalWidth = attachableInfo.MinimalWidth;
        }

        /// <summary>
        /// Content is disposed once, and only on managed disposal. It is then nulled, so
        /// IsContentPresent reports false afterwards. The base dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Content?.Dispose();
                    Content = null;
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }
    }
}
