/*
 * A workspace widget that lists the redirect settings of type Always and opens the redirection
 * settings dialog. A DynamicData pipeline takes the service's change set, keeps the Always
 * entries, wraps each in an AlwaysRedirectViewModel, moves the changes onto the UI or given
 * scheduler and binds them to a read-only collection. Items removed from the change set are
 * disposed by the pipeline. Dispose ends that subscription and the dialog command.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Splat;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Localization;
using CYTEREN.UI.Models.Dialogs.Settings;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.UI.Services.Dialogs;
using CYTEREN.UI.ViewModels.Widgets.AlwaysRedirects.Controls;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Dialogs.Settings;
using WorkspaceFrameContentType = CYTEREN.UI.Services.Workspaces.Models.WorkspaceFrameContentType;

namespace CYTEREN.UI.ViewModels.Widgets.AlwaysRedirects;

public class AlwaysRedirectsViewModel : WidgetViewModel, IContent
{
	/// <summary>
	/// Static metadata the workspace uses to place the widget: a default size of 6 high by 4 wide
	/// and a minimum of 4 by 3, with no filter or info content types.
	/// </summary>
	public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
	{
		Title = LocalizationResource.AlwaysRedirectsTitle,
		IconUri = ImageManager.GetIconUri("redirect.svg", false),
		WorkspaceFrameContentType = WorkspaceFrameContentType.AlwaysRedirects,
		AttachableGroup = AttachableGroup.Telephony,
		AttachableType = CYTEREN.UI.Controls.AttachableType.Document,
		WorkspaceFrameContentFilterType = null,
		WorkspaceFrameContentInfoType = null,
		DefaultHeight = 6,
		DefaultWidth = 4,
		MinimalHeight = 4,
		MinimalWidth = 3,
	};

	public ReadOnlyObservableCollection<AlwaysRedirectViewModel> Redirections => _redirections;

	public ReactiveCommand<Unit, Unit> CommandOpenRedirectSettingsDialog { get; }

	public AlwaysRedirectsViewModel(IUciRedirectService? uciRedirectService = null, IDialogService? dialogService = null, IScheduler? scheduler = null)
	{
		// If neither injection nor the locator supplies a service, the null-conditional chain
		// skips the pipeline and _redirectionsSubscribe stays null.
		uciRedirectService ??= Splat.Locator.Current.GetService<IUciRedirectService>();
		_dialogService = dialogService ?? Splat.Locator.Current.GetService<IDialogService>();

		// Only the Filter step decides membership, so a setting whose type changes away from
		// Always is dropped from the list.
		_redirectionsSubscribe = uciRedirectService?
			.Connect()
			.Filter(x => x.UciRedirectType == UciRedirectSettingType.Always)
			.Transform(uciRedirectSetting => new AlwaysRedirectViewModel(uciRedirectSetting))
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.Bind(out _redirections)
			.DisposeMany()
			.Subscribe();

		CommandOpenRedirectSettingsDialog = ReactiveCommand.Create(OpenRedirectSettingsDialog);
	}

	private void OpenRedirectSettingsDialog()
	{
		// The dialog opens already on the Redirection category and Redirections section,
		// registered under the SettingsViewModel type name.
		_dialogService.Show(new SettingsViewModel(SettingsCategory.Redirection, SettingsSection.Redirections), nameof(SettingsViewModel));
	}

	#region private fields

	private readonly IDialogService _dialogService;
	private bool _disposed;
	private readonly IDisposable? _redirectionsSubscribe;
	private readonly ReadOnlyObservableCollection<AlwaysRedirectViewModel> _redirections;

	#endregion private fields

	#region protected methods

	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				// Free any other managed objects here.
				_redirectionsSubscribe?.Dispose();
				CommandOpenRedirectSettingsDialog?.Dispose();
			}

			_disposed = true;
		}

		base.Dispose(disposing);
	}

	#endregion
}
