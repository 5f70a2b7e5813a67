using CYTEREN.Domain.Utils;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models.Workspace.Filter;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Services.WebViews;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.ViewModels.Workspaces;
using CYTEREN.Utils;
using System;
using AttachableInfo = CYTEREN.UI.Models.Workspace.AttachableInfo;

namespace CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls
{
	/// <summary>
	/// The "frame" view model for the workspace setup.
	/// </summary>
	public class WorkspaceSetupFrameViewModel : IGridExFrame
	{
		/// <summary>
		/// The web view service.
		/// </summary>
		private readonly IWebViewService _webViewService;

		/// <summary>
		/// If the frame default size should be reset on detach.
		/// </summary>
		private readonly bool _resetSize;

		/// <inheritdoc />
		public event IGridExFrame.DetachElement OnDetachElement;

		/// <inheritdoc />
		public string Title { get; private set; }

		/// <inheritdoc />
		public Uri IconUri { get; private set; }

		/// <inheritdoc />
		public AttachableType AttachableType { get; private set; }

		/// <inheritdoc />
		public WorkspaceFrameContentFilter ContentFilter { get; }

		/// <inheritdoc />
		public WorkspaceFrameContentInfo ContentInfo { get; }

		/// <inheritdoc />
		public Type ContentType { get; private set; }

		/// <inheritdoc />
		public string Id { get; }

		/// <inheritdoc />
		public int Row { get; set; }

		/// <inheritdoc />
		public int Column { get; set; }

		/// <inheritdoc />
		public int Height { get; set; }

		/// <inheritdoc />
		public int Width { get; set; }

		/// <inheritdoc />
		public int DefaultHeight { get; private set; }

		/// <inheritdoc />
		public int DefaultWidth { get; private set; }

		/// <inheritdoc />
		public int MinimalHeight { get; private set; }

		/// <inheritdoc />
		public int MinimalWidth { get; private set; }

		/// <inheritdoc />
		public IGridExAttachable Attachable { get; set; }

		/// <inheritdoc />
		public IGridExVisual Visual { get; }

		/// <summary>
		/// Creates a new instance of a workspace setup frame view model.
		/// </summary>
		/// <param name="attachableViewModel">The attachable view model to initialize from.</param>
		public WorkspaceSetupFrameViewModel(WorkspaceSetupAttachableViewModel attachableViewModel)
		{
			// Only frames created from an attachable reset to their default size when detached.
			// Frames built from existing frames keep their size.
			_resetSize = true;

			Title = attachableViewModel.Title;
			IconUri = attachableViewModel.IconUri;
			AttachableType = attachableViewModel.AttachableType;
			ContentInfo = attachableViewModel.WorkspaceFrameContentInfo;
			ContentType = attachableViewModel.ContentType;

			// Sizes are read from the content type's AttachableInfo. Row, Column, Height and Width
			// stay zero until the caller places the frame.
			SetContentSizes(attachableViewModel.ContentType);

			// A fresh id, so this frame never matches a saved frame when changes are compared by
			// id.
			Id = CommonUtils.GetBase64EncodedGuid();
			Attachable = attachableViewModel;
			// Created after every other property is set, as it is handed this frame.
			Visual = new WorkspaceSetupVisualViewModel(this);
		}

		/// <summary>
		/// Creates a new instance of a workspace setup frame view model.
		/// </summary>
		/// <param name="frameViewModel">The frame view model to initialize from.</param>
		public WorkspaceSetupFrameViewModel(WorkspaceFrameViewModel frameViewModel)
		{
			_resetSize = false;

			Title = frameViewModel.Title;
			IconUri = frameViewModel.IconUri;
			AttachableType = frameViewModel.AttachableType;
			// Null when the content does not implement IContentFilter or has no filter view model.
			ContentFilter = TryGetContentFilter(frameViewModel.Content);
			ContentInfo = TryGetContentInfo(frameViewModel.Content);
			ContentType = frameViewModel.ContentType;
			Id = frameViewModel.Id;
			Row = frameViewModel.Row;
			Column = frameViewModel.Column;
			Height = frameViewModel.Height;
			Width = frameViewModel.Width;
			DefaultHeight = frameViewModel.DefaultHeight;
			DefaultWidth = frameViewModel.DefaultWidth;
			MinimalHeight = frameViewModel.MinimalHeight;
			MinimalWidth = frameViewModel.MinimalWidth;

			Visual = new WorkspaceSetupVisualViewModel(this);
		}

		/// <summary>
		/// Creates a new instance of a workspace setup frame view model.
		/// </summary>
		/// <param name="workspaceFrame">The workspace frame to initialize from.</param>
		/// <param name="attachableInfos">The attachable informations to initialize from.</param>
		/// <param name="webViewService">The web view service.</param>
		public WorkspaceSetupFrameViewModel(WorkspaceFrame workspaceFrame, AttachableInfos attachableInfos, IWebViewService webViewService = null)
		{
			_webViewService = ValidateUtils.EnsureService<IWebViewService>(webViewService);
			_resetSize = false;

			// Runs before the title fallback below, so a title from the AttachableInfo takes
			// precedence over the queue name or web view title.
			InitializeFromFrame(attachableInfos);

			// Only filled when no title came from the AttachableInfo. It stays null for other
			// content infos or for a web view id the service does not return.
			Title ??= Title = TryGetTitle(workspaceFrame.ContentInfo);
			ContentFilter = workspaceFrame.ContentFilter;
			ContentInfo = workspaceFrame.ContentInfo;
			Id = workspaceFrame.Id;
			Row = workspaceFrame.Row;
			Column = workspaceFrame.Column;
			Height = workspaceFrame.Height;
			Width = workspaceFrame.Width;

			Visual = new WorkspaceSetupVisualViewModel(this);
		}

		/// <summary>
		/// Initializes this frame view model from a workspace frame.
		/// </summary>
		/// <param name="attachableInfos">The attachable informations.</param>
		private void InitializeFromFrame(AttachableInfos attachableInfos)
		{
			// With no content type or info, ContentType, title, icon, attachable type and sizes
			// keep their defaults.
			if (attachableInfos?.ContentType is null
				|| !attachableInfos.AttachableInfo.HasValue)
			{
				return;
			}

			var attachableInfo = attachableInfos.AttachableInfo.Value;

			ContentType = attachableInfos.ContentType;

			Title ??= Title = attachableInfo.Title;
			// Built from icon name and category only. IconUri is never set earlier in this
			// constructor.
			IconUri ??= IconUri = ImageManager.GetImageUri(attachableInfo.IconName, attachableInfo.ImageCategory);
			AttachableType = attachableInfo.AttachableType;
			// Sizes are read again from the content type's static AttachableInfo, not from the
			// value above.
			SetContentSizes(ContentType);
		}

		/// <summary>
		/// Sets the content sizes from a type.
		/// </summary>
		/// <param name="contentType">The content type.</param>
		private void SetContentSizes(Type contentType)
		{
			var contentInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, "AttachableInfo");
			if (!contentInfo.HasValue)
			{
				return;
			}

			DefaultHeight = contentInfo.Value.DefaultHeight;
			DefaultWidth = contentInfo.Value.DefaultWidth;
			MinimalHeight = contentInfo.Value.MinimalHeight;
			MinimalWidth = contentInfo.Value.MinimalWidth;
		}

		/// <summary>
		/// Tries to get the title from a workspace frame content info.
		/// </summary>
		/// <param name="contentInfo">The workspace frame content info.</param>
		/// <returns>The title or null.</returns>
		private string TryGetTitle(WorkspaceFrameContentInfo contentInfo)
		{
			return contentInfo switch
			{
				QueueWorkspaceFrameContentInfo queue => queue.QueueName,
				WebViewWorkspaceFrameContentInfo webView => _webViewService.Get(webView.WebViewId)?.Title,
				_ => default
			};
		}

		/// <summary>
		/// Tries to get the workspace frame content filter from a content model.
		/// </summary>
		/// <param name="content">The content model.</param>
		/// <returns>The workspace frame content filter or null.</returns>
		private WorkspaceFrameContentFilter TryGetContentFilter(IContent content)
		{
			return (content as IContentFilter)?.FilterViewModel?.WorkspaceFrameContentFilter;
		}

		/// <summary>
		/// Tries to get the workspace frame content info from a content model.
		/// </summary>
		/// <param name="content">The content model.</param>
		/// <returns>The workspace frame content info or null.</returns>
		private WorkspaceFrameContentInfo TryGetContentInfo(IContent content)
		{
			return (content as IContentInfo)?.ContentInfo?.WorkspaceFrameContentInfo;
		}

		/// <summary>
		/// Detach the frame visual.
		/// </summary>
		public void DetachVisual()
		{
			// The flag tells the handler whether to restore the default size.
			OnDetachElement?.Invoke(this, _resetSize);
		}
	}
}
