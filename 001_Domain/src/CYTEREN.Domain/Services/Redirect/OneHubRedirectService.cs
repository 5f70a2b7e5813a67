/*
 * Turns the UCI redirect settings into OneHubRedirect objects and sends changes back. Connect maps
 * each setting through GetRedirect, which caches one redirect per setting object and records the
 * setting under its redirect id. The id-based Enable, Disable and Update methods look the setting
 * up in that record, so they work only for ids already seen through Connect. CreateRedirect copies
 * the setting's change streams into the redirect's properties, starting with their current values,
 * so the redirect follows the setting from then on.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Services.Redirect.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Redirect;

/// <summary>
/// The own and group redirects as the UCI redirect service keeps them: one per called number and kind, switched and
/// edited through it.
/// </summary>
public class OneHubRedirectService : IOneHubRedirectService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Keyed by the setting instance, so the same setting object always yields the same redirect,
    /// and the entry lives only as long as the setting does.
    /// </summary>
    private readonly ConditionalWeakTable<UciRedirectSetting, OneHubRedirect> _redirects = new();
    /// <summary>
    /// Redirect id to the latest setting seen for it; every read and write takes a lock on this
    /// dictionary.
    /// </summary>
    private readonly Dictionary<string, UciRedirectSetting> _uciRedirectSettings = new();
    private IUciRedirectService? _uciRedirectService;

    public OneHubRedirectService(IUciRedirectService? uciRedirectService = null)
    {
        _uciRedirectService = uciRedirectService;
    }

    /// <summary>
    /// Resolved through EnsureService on first use when no service was passed in, then kept.
    /// </summary>
    private IUciRedirectService UciRedirectService => _uciRedirectService ??= _uciRedirectService.EnsureService();

    /// <summary>
    /// Transform calls GetRedirect for each setting in the change set, and AddKey keys the results
    /// by RedirectId.
    /// </summary>
    public IObservable<IChangeSet<OneHubRedirect, string>> Connect() =>
        UciRedirectService.Connect().Transform(GetRedirect).AddKey(redirect => redirect.RedirectId);

    public async Task EnableRedirectAsync(string redirectId) =>
        await UciRedirectService.SetRedirectSettingAsync(GetUciRedirectSetting(redirectId), true);

    public async Task DisableRedirectAsync(string redirectId) =>
        await UciRedirectService.SetRedirectSettingAsync(GetUciRedirectSetting(redirectId), false);

    public async Task UpdateRedirectAsync(string redirectId, string destinationPhoneNumber, TimeSpan timeout)
    {
        var setting = GetUciRedirectSetting(redirectId);
        // The number is passed both as the destination and as the last destination number, while
        // the last mailbox and the enabled state are kept. The timeout is cut to whole seconds, so
        // 90.7 seconds is sent as 90.
        await UciRedirectService.SetRedirectSettingAsync(setting, destinationPhoneNumber, UciRedirectSettingDestinationType.Number,
            destinationPhoneNumber, setting.LastDestinationMailbox, (int)timeout.TotalSeconds, setting.IsEnabled);
    }

    public async Task UpdateRedirectAsync(string redirectId, OneHubMailbox destinationMailbox, TimeSpan timeout)
    {
        var setting = GetUciRedirectSetting(redirectId);
        // The mailbox is looked up by id among the setting's own mailboxes; a null
        // destinationMailbox or an unknown id leaves it null, and then null is sent as the
        // destination.
        var mailbox = setting.Mailboxes.FirstOrDefault(uciMailbox => uciMailbox.MailboxId == destinationMailbox?.Id);
        await UciRedirectService.SetRedirectSettingAsync(setting, mailbox?.MailboxId, UciRedirectSettingDestinationType.Mailbox,
            setting.LastDestinationNumber, mailbox, (int)timeout.TotalSeconds, setting.IsEnabled);
    }

    /// <summary>
    /// Logs a warning and throws KeyNotFoundException for ids that no Connect emission has recorded
    /// yet.
    /// </summary>
    private UciRedirectSetting GetUciRedirectSetting(string redirectId)
    {
        lock (_uciRedirectSettings)
        {
            if (_uciRedirectSettings.TryGetValue(redirectId, out var setting))
            {
                return setting;
            }
        }

        Logger.Warn($"Unknown redirect {redirectId}");
        throw new KeyNotFoundException($"Unknown redirect {redirectId}");
    }

    private OneHubRedirect GetRedirect(UciRedirectSetting setting)
    {
        // CreateRedirect runs only the first time this setting instance is seen.
        var redirect = _redirects.GetValue(setting, CreateRedirect);
        lock (_uciRedirectSettings)
        {
            // The indexer overwrites, so a newer setting object with the same id replaces the
            // older one for later lookups.
            _uciRedirectSettings[redirect.RedirectId] = setting;
        }

        return redirect;
    }

    private static OneHubRedirect CreateRedirect(UciRedirectSetting setting)
    {
        var mailboxes = setting.Mailboxes.Select(ToMailbox).ToList();
        // The id joins the called number id and the enum name: CalledNumberId "12" with type Busy
        // gives "12/Busy". Always maps to Unconditional, Busy to Dynamic, and every other type to
        // NoAnswer. Visible starts as true.
        var redirect = new OneHubRedirect
        {
            RedirectId = $"{setting.CalledNumberId}/{setting.UciRedirectType}",
            PhoneNumberId = setting.CalledNumberId,
            PhoneNumber = setting.CalledNumber,
            IsGroupRedirect = setting.IsGroupRedirect,
            RedirectType = setting.UciRedirectType switch
            {
                UciRedirectSettingType.Always => OneHubRedirectType.Unconditional,
                UciRedirectSettingType.Busy => OneHubRedirectType.Dynamic,
                _ => OneHubRedirectType.NoAnswer
            },
            Mailboxes = mailboxes,
            Visible = true
        };
        // StartWith pushes the current value first, so the redirect holds it as soon as it is
        // created; repeated values are dropped by the setter.
        setting.IsEnabledChanged.StartWith(setting.IsEnabled).Subscribe(isEnabled => redirect.Enabled = isEnabled);
        // The setting keeps seconds: 20 becomes 00:00:20.
        setting.TimeoutChanged.StartWith(setting.Timeout).Subscribe(timeout => redirect.Timeout = TimeSpan.FromSeconds(timeout));
        setting.LastDestinationNumberChanged.StartWith(setting.LastDestinationNumber)
            .Subscribe(number => redirect.LastDestinationPhoneNumber = number);
        // Matched by id against the mailbox list built above; when there is no match or no
        // mailbox, the property becomes null.
        setting.LastDestinationMailboxChanged.StartWith(setting.LastDestinationMailbox)
            .Subscribe(mailbox => redirect.LastDestinationMailbox = mailboxes.FirstOrDefault(m => m.Id == mailbox?.MailboxId));
        // Both inputs start with their current values, so CombineLatest emits at once, and again
        // on each change of either. Each emission builds a new target: Mailbox type looks up the
        // mailbox whose id equals the destination (null if none), and any other type takes the
        // destination as the phone number.
        setting.DestinationChanged.StartWith(setting.Destination)
            .CombineLatest(setting.DestinationTypeChanged.StartWith(setting.DestinationType))
            .Subscribe(destination => redirect.RedirectTarget = destination.Second == UciRedirectSettingDestinationType.Mailbox
                ? new OneHubRedirectTarget
                {
                    RedirectTargetType = OneHubRedirectTargetType.Mailbox,
                    Mailbox = mailboxes.FirstOrDefault(m => m.Id == destination.First)
                }
                : new OneHubRedirectTarget { RedirectTargetType = OneHubRedirectTargetType.PhoneNumber, PhoneNumber = destination.First });
        return redirect;
    }

    private static OneHubMailbox ToMailbox(UciMailbox mailbox) => new() { Id = mailbox.MailboxId, Name = mailbox.MailboxName };
}
