/*
 * One row of the Always redirects list, wrapping a single redirect setting in a
 * UciRedirectSettingProxy. FriendlyDestination and IsEnabled are Fody output properties fed by
 * WhenAnyValue on the proxy's properties and delivered on the given scheduler or the main thread.
 * The toggle command sends the inverted enabled state to the redirect service. The view model owns
 * the proxy and disposes it together with its subscriptions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.UI.Models;
using CYTEREN.UI.Models.Proxies;

namespace CYTEREN.UI.ViewModels.Widgets.AlwaysRedirects.Controls;

public class AlwaysRedirectViewModel : DisposableReactiveObject
{
	[ObservableAsProperty]
	public string? FriendlyDestination => _friendlyDestination?.Value;

	[ObservableAsProperty]
	public bool IsEnabled => _isEnabled?.Value ?? false;

	/// <summary>
	/// Source and IsGroupRedirect read the proxy directly and do not raise change notifications of
	/// their own.
	/// </summary>
	public string? Source => _uciRedirectSettingProxy.CalledNumber;

	public bool IsGroupRedirect => _uciRedirectSettingProxy.IsGroupRedirect;

	public ReactiveCommand<Unit, Unit> ToggleRedirectionCommand { get; }

	public AlwaysRedirectViewModel(UciRedirectSetting uciRedirectSetting, IUciRedirectService? uciRedirectService = null, IScheduler? scheduler = null)
	{
		_uciRedirectService = uciRedirectService ?? Splat.Locator.Current.GetService<IUciRedirectService>();

		_uciRedirectSettingProxy = new UciRedirectSettingProxy(uciRedirectSetting);

		// A change to either Destination or DestinationType yields a new tuple, so the display
		// text is rebuilt for both.
		_friendlyDestinationSubscribe = this
			.WhenAnyValue(x => x._uciRedirectSettingProxy.Destination, x => x._uciRedirectSettingProxy.DestinationType)
			.Select(GetFriendlyDestination)
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.ToPropertyEx(this, x => x.FriendlyDestination);

		_isEnabledSubscribe = this
			.WhenAnyValue(x => x._uciRedirectSettingProxy.IsEnabled)
			.ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
			.ToPropertyEx(this, x => x.IsEnabled);

		// The command binds to the parameterless overload, which passes null and so always flips
		// the current state.
		ToggleRedirectionCommand = ReactiveCommand.CreateFromTask(ToggleRedirectionAsync);
	}

	/// <summary>
	/// An explicit value sets that state, while null inverts the stored flag: an enabled setting is
	/// sent with false.
	/// </summary>
	public async Task ToggleRedirectionAsync(bool? toggleEnabled)
	{
		var uciRedirectSetting = _uciRedirectSettingProxy.GetUciRedirectSetting();
		toggleEnabled ??= !uciRedirectSetting.IsEnabled;

		// Only the service call is made here; the row's IsEnabled changes only when the proxy
		// reports the new value.
		await _uciRedirectService.SetRedirectSettingAsync(uciRedirectSetting, toggleEnabled.Value);
	}

	#region private fields

	private readonly IUciRedirectService _uciRedirectService;
	private bool _disposed;
	private readonly IDisposable? _friendlyDestinationSubscribe;
	private readonly IDisposable? _isEnabledSubscribe;
	private readonly UciRedirectSettingProxy _uciRedirectSettingProxy;

	private ObservableAsPropertyHelper<string?>? _friendlyDestination;
	private ObservableAsPropertyHelper<bool>? _isEnabled;

	#endregion private fields

	#region private methods

	/// <summary>
	/// Mailbox destinations are shown by name: when the type is Mailbox and mailboxes exist, the
	/// first mailbox whose MailboxId equals the destination supplies its MailboxName. When none
	/// matches, the raw destination is kept.
	/// </summary>
	private string GetFriendlyDestination((string? Destination, UciRedirectSettingDestinationType DestinationType) redirectSettings)
	{
		(var destination, UciRedirectSettingDestinationType destinationType) = redirectSettings;

		// A null or empty destination shows as an empty string.
		if (string.IsNullOrEmpty(destination))
		{
			return string.Empty;
		}

		var uciMailboxes = _uciRedirectSettingProxy.Mailboxes;
		if (destinationType == UciRedirectSettingDestinationType.Mailbox && uciMailboxes.Any())
		{
			destination = uciMailboxes.FirstOrDefault(x => x.MailboxId == destination)?.MailboxName ?? destination;
		}

		return destination;
	}

	private async Task ToggleRedirectionAsync()
	{
		await ToggleRedirectionAsync(null);
	}

	#endregion

	#region protected methods

	protected override void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				// Free any other managed objects here.
				_friendlyDestinationSubscribe?.Dispose();
				_isEnabledSubscribe?.Dispose();
				ToggleRedirectionCommand?.Dispose();
				// The proxy is disposed here because this view model creates it in its
				// constructor.
				_uciRedirectSettingProxy?.Dispose();
			}

			_disposed = true;
		}

		base.Dispose(disposing);
	}

	#endregion
}
