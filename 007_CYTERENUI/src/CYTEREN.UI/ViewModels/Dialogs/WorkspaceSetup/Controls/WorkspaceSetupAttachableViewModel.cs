using CYTEREN.UI.Controls;
using CYTEREN.UI.Helper;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Models.Workspace.Info;
using CYTEREN.UI.Services.WebViews.Models;
using CYTEREN.UI.Various;
using System;
using System.Reactive;
using ReactiveUI;

namespace CYTEREN.UI.ViewModels.Dialogs.WorkspaceSetup.Controls
{
	/// <summary>
	/// The "attachable" view model for the workspace setup.
	/// </summary>
	public class WorkspaceSetupAttachableViewModel : ReactiveUI.ReactiveObject, IGridExAttachable
	{
		/// <summary>
		/// Gets the attachable title, is displayed as a tool item.
		/// </summary>
		public string Title { get; private set; }

		/// <summary>
		/// Gets the attachable tooltip, is displayed as a tool item.
		/// </summary>
		public string ToolTip { get; private set; }

		/// <summary>
		/// Gets the attachable icon uri, is displayed as a tool item.
		/// </summary>
		public Uri IconUri { get; private set; }

		/// <summary>
		/// Gets the attachable group, each attachable model needs to belong to a group.
		/// </summary>
		public AttachableGroup AttachableGroup { get; private set; }

		/// <summary>
		/// Gets the workspace frame content info.
		/// </summary>
		public WorkspaceFrameContentInfo WorkspaceFrameContentInfo { get; }

		/// <inheritdoc />
		[ReactiveUI.Fody.Helpers.Reactive]
		public bool IsActive { get; set; }

		/// <inheritdoc />
		public AttachableType AttachableType { get; set; }

		/// <inheritdoc />
		public Type ContentType { get; }

		/// <inheritdoc />
		public bool CanAttach { get; }

		/// <inheritdoc />
		public int DefaultHeight { get; private set; }

		/// <inheritdoc />
		public int DefaultWidth { get; private set; }

		/// <inheritdoc />
		public int MinimalHeight { get; private set; }

		/// <inheritdoc />
		public int MinimalWidth { get; private set; }

		/// <summary>
		/// Gets the command that asks the workspace setup to attach this attachable to the first free frame of its grid.
		/// </summary>
		public ReactiveCommand<Unit, WorkspaceSetupAttachableViewModel> AttachCommand { get; }

		/// <summary>
		/// Creates a new instance of a workspace setup attachable view model.
		/// </summary>
		/// <param name="contentType">The content type of the attachable.</param>
		public WorkspaceSetupAttachableViewModel(Type contentType)
		{
			// Without a static AttachableInfo on the type, title, icon, group and sizes keep their
			// defaults (null and zero). WorkspaceFrameContentInfo always stays null for this kind
			// of attachable.
			Initialize(contentType);
			ContentType = contentType;
			CanAttach = true;
			AttachCommand = CreateAttachCommand();
		}

		/// <summary>
		/// Creates a new instance of a workspace setup attachable view model for a web view.
		/// </summary>
		/// <param name="webView">The web view model to initialize from.</param>
		public WorkspaceSetupAttachableViewModel(WebView webView)
		{
			// Title and icon come from the web view. The content info records the web view id so a
			// saved frame can be matched back to this web view.
			ContentType = Initialize(webView);
			CanAttach = true;
			AttachCommand = CreateAttachCommand();
			WorkspaceFrameContentInfo = new WebViewWorkspaceFrameContentInfo
			{
				WebViewId = webView.Id
			};
		}

		/// <summary>
		/// Creates a new instance of a workspace setup attachable view model for a single queue.
		/// </summary>
		/// <param name="queueId">The queue id of the attachable.</param>
		/// <param name="queueName">The queue name of the attachable.</param>
		/// <param name="hasPremiumLicence">If the user has a premium licence, the else is basic.</param>
		public WorkspaceSetupAttachableViewModel(string queueId, string queueName, bool hasPremiumLicence)
		{
			ContentType = Initialize(queueName);
			// Without a premium licence the queue is still listed, but its attach command stays
			// disabled.
			CanAttach = hasPremiumLicence;
			// Reads CanAttach, so it must follow the line above.
			ToolTip = CanAttach ? null : Localization.LocalizationResource.CommonBasicEditionTooltip;
			// CanAttach is assigned first so the command's first can-execute value already
			// reflects it.
			AttachCommand = CreateAttachCommand();
			WorkspaceFrameContentInfo = new QueueWorkspaceFrameContentInfo
			{
				QueueId = queueId,
				QueueName = queueName
			};
		}

		/// <summary>
		/// Initializes the base attachable for all content types.
		/// </summary>
		/// <param name="contentType">The content type to initialize the base attachable from.</param>
		private void Initialize(Type contentType)
		{
			// Looked up by the literal property name, which must match the static property on the
			// content type.
			var attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, "AttachableInfo");
			if (!attachableInfo.HasValue)
			{
				return;
			}

			SetTitle(attachableInfo.Value);
			SetIconUri(attachableInfo.Value);
			SetContentOptions(attachableInfo.Value);
			SetContentSizes(attachableInfo.Value);
		}

		/// <summary>
		/// Initializes the attachable for the web view view model.
		/// </summary>
		/// <param name="webView">The web view model to initialize from.</param>
		/// <returns>The content type.</returns>
		private Type Initialize(WebView webView)
		{
			var contentType = webView.ContentType;

			var attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, "AttachableInfo");

			// Title and icon are taken from the web view, so only the options and sizes come from
			// the AttachableInfo.
			Title = webView.Title;
			SetIconUri(webView.WebViewType);

			if (attachableInfo.HasValue)
			{
				SetContentOptions(attachableInfo.Value);
				SetContentSizes(attachableInfo.Value);
			}

			return contentType;
		}

		/// <summary>
		/// Initializes the attachable for the queue view model.
		/// </summary>
		/// <param name="queueName">The queue name into the initialize the attachable from.</param>
		/// <returns>The content type.</returns>
		private Type Initialize(string queueName)
		{
			// Every queue shares this content type. Queues differ only by the
			// QueueWorkspaceFrameContentInfo set in the constructor.
			var contentType = typeof(ViewModels.Widgets.Queue.QueueViewModel);
			var attachableInfo = AttributeHelper.GetStaticProperty<AttachableInfo?>(contentType, "AttachableInfo");

			Title = queueName;

			if (attachableInfo.HasValue)
			{
				SetIconUri(attachableInfo.Value);
				SetContentOptions(attachableInfo.Value);
				SetContentSizes(attachableInfo.Value);
			}

			return contentType;
		}

		/// <summary>
		/// Creates the attach command, it can execute while the attachable may be attached and is not active.
		/// </summary>
		/// <returns>The attach command.</returns>
		private ReactiveCommand<Unit, WorkspaceSetupAttachableViewModel> CreateAttachCommand()
		{
			// The command returns this instance so the workspace setup knows which attachable to
			// place. It is disabled while CanAttach is false or IsActive is true.
			return ReactiveCommand.Create(() => this, this.WhenAnyValue(x => x.IsActive, isActive => CanAttach && !isActive));
		}

		/// <inheritdoc />
		public IGridExFrame CreateGridFrame()
		{
			// Each call yields a new frame with a new id.
			return new WorkspaceSetupFrameViewModel(this);
		}

		/// <summary>
		/// Sets the title.
		/// </summary>
		/// <param name="attachableInfo">The attachable informations.</param>
		private void SetTitle(AttachableInfo attachableInfo)
		{
			Title = attachableInfo.Title;
		}

		/// <summary>
		/// Sets the icon uri.
		/// </summary>
		/// <param name="attachableInfo">The attachable informations.</param>
		private void SetIconUri(AttachableInfo attachableInfo)
		{
			// An explicit IconUri wins over the one built from icon name and category.
			IconUri = attachableInfo.IconUri ?? ImageManager.GetImageUri(attachableInfo.IconName, attachableInfo.ImageCategory);
		}

		/// <summary>
		/// Sets the icon uri.
		/// </summary>
		/// <param name="webViewType">The web view type.</param>
		private void SetIconUri(WebViewType webViewType)
		{
			Uri iconUri = null;
			switch (webViewType)
			{
				case WebViewType.Default:
				case WebViewType.Url:
					iconUri = ImageManager.GetImageUri("browser.svg", ImageCategory.Common);
					break;

				case WebViewType.DoorCamera:
					iconUri = ImageManager.GetImageUri("camera.svg", ImageCategory.Common);
					break;
			}

			// Web view types not listed above leave IconUri null, and any earlier value is
			// overwritten.
			IconUri = iconUri;
		}

		/// <summary>
		/// Sets the content options.
		/// </summary>
		/// <param name="attachableInfo">The attachable informations.</param>
		private void SetContentOptions(AttachableInfo attachableInfo)
		{
			AttachableGroup = attachableInfo.AttachableGroup;
			AttachableType = attachableInfo.AttachableType;
		}

		/// <summary>
		/// Sets the content sizes.
		/// </summary>
		/// <param name="attachableInfo">The attachable informations.</param>
		private void SetContentSizes(AttachableInfo attachableInfo)
		{
			DefaultHeight = attachableInfo.DefaultHeight;
			DefaultWidth = attachableInfo.DefaultWidth;
			MinimalHeight = attachableInfo.MinimalHeight;
			MinimalWidth = attachableInfo.MinimalWidth;
		}
	}
}
