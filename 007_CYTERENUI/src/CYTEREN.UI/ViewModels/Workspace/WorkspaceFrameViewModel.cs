/*
 * Builds the view model for one frame of a workspace grid from one of three sources: a saved
 * WorkspaceFrame, a WorkspaceTemplateFrame or a WorkspaceSetupFrameViewModel. Each public
 * constructor chains to the private one to resolve the content-filter factory, copies position,
 * size and identity, and then calls one of two Initialize overloads. The enum overload finds the
 * content type and AttachableInfo for the frame's content type, resolves the content from Splat,
 * and fills in title, icon, attachable type, content options and sizes. The Type overload is used
 * by the setup path, which already carries the title, icon and attachable type, so it sets only
 * content options and sizes. Dispose releases the resolved content.
 */
using System;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Factories.Interfaces;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models.Dialogs;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using Splat;
using CYTEREN.UI.Models;
using CYTEREN.Utils;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.ViewModels.Workspace
{
    public class WorkspaceFrameViewModel : CYTEREN.UI.Models.DisposableReactiveObject, IWorkspaceFrame
    {
        #region Dependency Injection

        /// <summary>
        /// Creates the filter view model in SetContentFilter; it comes from the Splat locator when
        /// no factory is passed in.
        /// </summary>
        private readonly IContentFilterFactory _contentFilterFactory;

        #endregion

        #region Declaration

        private bool _disposed;
        /// <summary>
        /// Not readonly because SetContentFilter creates a default instance when the source
        /// supplied none.
        /// </summary>
        private WorkspaceFrameContentFilter _workspaceFrameContentFilter;

        #endregion

        #region Properties

        public string Title { get; private set; }
        public Uri IconUri { get; private set; }
        public AttachableType AttachableType { get; private set; }
        /// <summary>
        /// Id, Row, Column, Height and Width are get-only and are assigned only in the
        /// constructors.
        /// </summary>
        public string Id { get; }
        public int Row { get; }
        public int Column { get; }
        public int Height { get; }
        public int Width { get; }
        /// <summary>
        /// The default and minimal sizes stay 0 when Initialize returns before SetContentSizes.
        /// </summary>
        public int DefaultHeight { get; private set; }
        public int DefaultWidth { get; private set; }
        public int MinimalHeight { get; private set; }
        public int MinimalWidth { get; private set; }
        public IContent Content { get; private set; }
        public Type ContentType { get; private set; }
        public WorkspaceFrameContentType WorkspaceFrameContentType { get; private set; }
        public WorkspaceFrameContentInfo WorkspaceFrameContentInfo { get; }

        #endregion

        /// <summary>
        /// Private, so each instance is built by a public constructor that also sets position and
        /// content.
        /// </summary>
        private WorkspaceFrameViewModel(IContentFilterFactory contentFilterFactory = null)
        {
            _contentFilterFactory = contentFilterFactory ?? Locator.Current.GetService<IContentFilterFactory>();
        }

        /// <summary>
        /// A saved frame with a null or empty Id gets a new base64-encoded GUID. When title is
        /// null, SetTitle later takes the title from the AttachableInfo.
        /// </summary>
        public WorkspaceFrameViewModel(WorkspaceFrame workspaceFrame, string title = null, IContentFilterFactory contentFilterFactory = null) : this(contentFilterFactory)
        {
            _workspaceFrameContentFilter = workspaceFrame.WorkspaceFrameContentFilter;
            WorkspaceFrameContentInfo = workspaceFrame.WorkspaceFrameContentInfo;
            Id = String.IsNullOrEmpty(workspaceFrame.Id) ? CommonUtils.GetBase64EncodedGuid() : workspaceFrame.Id;
            Title = title;
            Row = workspaceFrame.Row;
            Column = workspaceFrame.Column;
            Height = workspaceFrame.Height;
            Width = workspaceFrame.Width;
            WorkspaceFrameContentType = workspaceFrame.WorkspaceFrameContentType;

            Initialize(workspaceFrame.WorkspaceFrameContentType);
        }

        /// <summary>
        /// Template frames always get a fresh Id and carry no filter, content info, title or icon.
        /// SetContentFilter therefore creates a new filter instance, SetContentInfo passes a null
        /// content info to the info type's constructor, and the title and icon come from the
        /// AttachableInfo.
        /// </summary>
        public WorkspaceFrameViewModel(WorkspaceTemplateFrame workspaceTemplateFrame, IContentFilterFactory contentFilterFactory = null) : this(contentFilterFactory)
        {
            Id = CommonUtils.GetBase64EncodedGuid();
            Row = workspaceTemplateFrame.Row;
            Column = workspaceTemplateFrame.Column;
            Height = workspaceTemplateFrame.Height;
            Width = workspaceTemplateFrame.Width;
            WorkspaceFrameContentType = workspaceTemplateFrame.WorkspaceFrameContentType;

            Initialize(workspaceTemplateFrame.WorkspaceFrameContentType);
        }

        /// <summary>
        /// The setup frame already resolved ContentType, so the Type overload of Initialize is
        /// used. WorkspaceFrameContentType is not copied here; SetContentOptions takes it from the
        /// AttachableInfo.
        /// </summary>
        public WorkspaceFrameViewModel(WorkspaceSetupFrameViewModel workspaceSetupFrame, IContentFilterFactory contentFilterFactory = null) : this(contentFilterFactory)
        {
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
        /// Each early return leaves the remaining members unset. For example, when
        /// GetAttachableInfos yields null, Content stays null and every size stays 0. Content must
        /// be resolved before SetContentOptions, because the filter and info steps cast Content.
        /// </summary>
        private void Initialize(WorkspaceFrameContentType workspaceFrameContentType)
        {
            var attachableInfos = workspaceFrameContentType.GetAttachableInfos();

            if (attachableInfos == null)
                return;

            // Content Type
            var (contentType, attachableInfo) = attachableInfos.Value;

            if (contentType == null)
                return;

            if (attachableInfo == null)
                return;

            if (!TrySetContent(contentType))
                return;

            // ContentType is recorded only after a content instance was actually resolved for it.
            ContentType = contentType;

            // Title
            SetTitle(attachableInfo.Value);

            // IconUri
            SetIconUri(attachableInfo.Value);

            // AttachableType
            SetAttachableType(attachableInfo.Value);

            // ContentOptions
            SetContentOptions(attachableInfo.Value);

            // Content Sizes
            SetContentSizes(attachableInfo.Value);
        }

        private void Initialize(Type contentType)
        {
            if (!TrySetContent(contentType))
                return;

            // Reads the static property named "AttachableInfo" on the content type; when it is
            // null, neither content options nor sizes are applied.
            var attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, "AttachableInfo");

            if (attachableInfo == null)
                return;

            // ContentOptions
            SetContentOptions(attachableInfo.Value);

            // Content Sizes
            SetContentSizes(attachableInfo.Value);
        }

        /// <summary>
        /// Resolves the content from the Splat locator by its runtime type. It returns false when
        /// nothing is registered for that type and leaves Content unchanged.
        /// </summary>
        private bool TrySetContent(Type contentType)
        {
            var content = (IContent)Locator.Current.GetService(contentType);

            if (content == null)
                return false;

            Content = content;

            return true;
        }

        /// <summary>
        /// The ??= keeps a title that a constructor already supplied.
        /// </summary>
        private void SetTitle(AttachableInfo attachableInfo)
        {
            Title ??= attachableInfo.Title;
        }

        /// <summary>
        /// The ??= likewise keeps an icon that a constructor already supplied.
        /// </summary>
        private void SetIconUri(AttachableInfo attachableInfo)
        {
            IconUri ??= attachableInfo.IconUri;
        }

        private void SetAttachableType(AttachableInfo attachableInfo)
        {
            AttachableType = attachableInfo.AttachableType;
        }

        /// <summary>
        /// The content type is set first; the filter and info steps that follow both cast Content
        /// to a narrower interface.
        /// </summary>
        private void SetContentOptions(AttachableInfo attachableInfo)
        {
            SetWorkspaceFrameContentType(attachableInfo.WorkspaceFrameContentType);
            SetContentFilter(attachableInfo);
            SetContentInfo(attachableInfo);
        }

        /// <summary>
        /// Overwrites any value a constructor copied from its source with the one from the
        /// AttachableInfo.
        /// </summary>
        private void SetWorkspaceFrameContentType(WorkspaceFrameContentType workspaceFrameContentType)
        {
            WorkspaceFrameContentType = workspaceFrameContentType;
        }

        private void SetContentFilter(AttachableInfo attachableInfo)
        {
            var workspaceFrameContentFilterType = attachableInfo.WorkspaceFrameContentFilterType;

            if (workspaceFrameContentFilterType == null)
                return;

            // The FilterType on this attribute tells the factory which filter view model to build.
            var workspaceFrameContentFilterAttribute = AttributeHelper.GetCustomAttribute<WorkspaceFrameContentFilterAttribute>(workspaceFrameContentFilterType);

            // A filter carried over from a saved frame or the setup dialog is kept; otherwise a
            // new instance is made with the filter type's parameterless constructor.
            _workspaceFrameContentFilter ??= (WorkspaceFrameContentFilter)Activator.CreateInstance(workspaceFrameContentFilterType);

            // When the factory returns null, the content is left without a filter view model.
            if (_contentFilterFactory.Create<ContentFilterViewModel>(workspaceFrameContentFilterAttribute.FilterType, _workspaceFrameContentFilter) is not { } contentFilterViewModel)
                return;

            ((IContentFilter)Content).FilterViewModel = contentFilterViewModel;
        }

        private void SetContentInfo(AttachableInfo attachableInfo)
        {
            var workspaceFrameContentInfoType = attachableInfo.WorkspaceFrameContentInfoType;
            if (workspaceFrameContentInfoType == null)
                return;

            // The info type's constructor receives the frame's WorkspaceFrameContentInfo as its
            // single argument, which is null for frames built from a template.
            var workspaceFrameContentInfo = (ContentInfo)Activator.CreateInstance(workspaceFrameContentInfoType, new object[] { WorkspaceFrameContentInfo });

            if (workspaceFrameContentInfo == null)
                return;

            ((IContentInfo)Content).ContentInfo = workspaceFrameContentInfo;
        }

        /// <summary>
        /// Copies the four size limits from the AttachableInfo without changing them.
        /// </summary>
        private void SetContentSizes(AttachableInfo attachableInfo)
        {
            DefaultHeight = attachableInfo.DefaultHeight;
            DefaultWidth = attachableInfo.DefaultWidth;
            MinimalHeight = attachableInfo.MinimalHeight;
            MinimalWidth = attachableInfo.MinimalWidth;
        }

        #region IDisposable

        /// <summary>
        /// Idempotent through _disposed; the content is disposed and cleared only when disposing is
        /// true.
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

        #endregion
    }
}
