/*
 * Keeps an observable local list of redirect settings and sends changes to them to the UCI server.
 * On login, OnConnect queues a full reload. The reload clears the list and, if the "redirection"
 * permission is granted, fills it with one getRedirectSettings query per RedirectSettingType.
 * Change notifications arrive through redirectSettingsChanged and go on the same queue, so they
 * update cached items in place in order with any reload. On logout the list is emptied, and _lock
 * guards each access to the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using DynamicData;
using de.cyteren.integration.uci.java.v30.types;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Models.Uci.Lists;
using CYTEREN.Domain.Models.Uci.Redirect;
using CYTEREN.Domain.Models.Events;
using de.cyteren.integration.uci.java.v30.values;
using java.util;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Domain.Services.Uci;


/// <summary>
/// Implements UciRedirectEvents itself because the base class passes this instance to the proxy
/// when subscribing, so the proxy's redirect callbacks land here.
/// </summary>
public class UciRedirectService : UciService<UciRedirectEvents, UciRedirectRequests>, IUciRedirectService, UciRedirectEvents
{
    /// <summary>
    /// A reload fills this list through Clear and AddRange. Change notifications only mutate
    /// existing items through Update and never add or remove any.
    /// </summary>
    private readonly ISourceList<UciRedirectSetting> _uciRedirectSettings;

    private readonly object _lock = new ();

    public UciRedirectService(IUciConnectionService uciConnectionService = null, IEventService eventService = null, string? agentName = null) : base(uciConnectionService, eventService, agentName)
    {
        _uciRedirectSettings = new SourceList<UciRedirectSetting>();

        // Starts queue processing only after the list has been created, so queued reloads and
        // updates always find it set.
        BeginQueueing();
    }

    /// <summary>
    /// A new subscriber to the DynamicData stream first receives the current items as one change
    /// set and then each later change.
    /// </summary>
    public IObservable<IChangeSet<UciRedirectSetting>> Connect()
    {
        lock (_lock)
            return _uciRedirectSettings.Connect();
    }

    /// <summary>
    /// Runs on the thread pool. It does nothing while Requests is null, and it only logs
    /// exceptions, so the returned task completes normally even when the request fails.
    /// </summary>
    public async Task SetRedirectSettingAsync(UciRedirectSetting uciRedirectSetting, bool toggleEnabled)
    {
        await Task.Run(() => { try { Requests?.setRedirectSetting(uciRedirectSetting.GetRedirectSetting(toggleEnabled)); } catch (Exception e) { Logger.Error(e); } });
    }

    /// <summary>
    /// Works like the toggle-only overload but builds the setting with a new destination,
    /// destination type, last number, mailbox and timeout.
    /// </summary>
    public async Task SetRedirectSettingAsync(UciRedirectSetting uciRedirectSetting, string destination, UciRedirectSettingDestinationType destinationType, string lastDestinationNumber, UciMailbox lastDestinationMailbox, int timeout, bool toggleEnabled)
    {
        await Task.Run(() => { try { Requests?.setRedirectSetting(uciRedirectSetting.GetRedirectSetting(destination, destinationType, lastDestinationNumber, lastDestinationMailbox, timeout, toggleEnabled)); } catch (Exception e) { Logger.Error(e); } });
    }

    #region UciRedirectEvents

    /// <summary>
    /// Called from the UCI client. Queuing the update, rather than applying it here, keeps it
    /// behind any reload that is still pending.
    /// </summary>
    public void redirectSettingsChanged(List redirectSettings)
    {
        Enqueue(() => UpdateRedirectSettingsAsync(redirectSettings));
    }

    #endregion


    #region UciService

    /// <inheritdoc />
    protected override void OnConnect()
    {
        // The base call publishes connected = true before the reload is queued.
        base.OnConnect();

        // The reload is queued, not awaited, so the connection event handler returns at once.
        Enqueue(CacheRedirectSettingsAsync);
    }

    /// <inheritdoc />
    protected override void OnDisconnect()
    {
        base.OnDisconnect();

        // Empties the list so subscribers stop seeing settings from the ended session.
        ClearCache();
    }

    #endregion

    private async Task UpdateRedirectSettingsAsync(List redirectSettings)
    {
        await Task.Run(() =>
        {
            // redirectSettings is a java.util.List, so it is walked with size() and get(i), and
            // each element is cast to RedirectSetting.
            for (var i = 0; i < redirectSettings.size(); i++)
            {
                var updated = (RedirectSetting)redirectSettings.get(i);
                var updatedCalledNumberId = updated.getCalledNumberId();
                var updatedUciRedirectSettingType = updated.getType();

                // Matches on called number and type, which relies on the C# UciRedirectType values
                // equalling the Java enum's ordinals; for example, ordinal 2 matches a cached item
                // whose type casts to 2. Entries with no cached match are dropped, not added.
                lock (_lock)
                    foreach (var cached in _uciRedirectSettings.Items)
                        if (cached.CalledNumberId == updatedCalledNumberId && (int)cached.UciRedirectType == updatedUciRedirectSettingType.ordinal())
                            cached.Update(updated);
            }
        });
    }

    private async Task CacheRedirectSettingsAsync()
    {
        // Requests stays null when the proxy did not provide redirect requests, so there is
        // nothing to query.
        if (this.Requests == null)
            return;
        if (!this.IsPermissionGranted("redirection")) return;
        await SetRedirectSettingsCacheAsync();
    }

    private async Task SetRedirectSettingsCacheAsync()
    {
        // Clears before querying so old and new settings are never mixed in one list.
        lock (_lock)
            _uciRedirectSettings.Clear();

        // Types are queried one after another. If the query for one type throws, its settings are
        // missing and the other types are still added.
        foreach (RedirectSettingType redirectSettingType in RedirectSettingType.values())
        {
            var redirectSettings = await GetRedirectSettingsAsync(redirectSettingType);

            if (redirectSettings != null)
                lock (_lock)
                    _uciRedirectSettings.AddRange(redirectSettings);
        }
    }

    /// <summary>
    /// Returns null when Requests is missing or the query throws, and an empty list when the server
    /// returns no settings.
    /// </summary>
    private async Task<List<UciRedirectSetting>?> GetRedirectSettingsAsync(RedirectSettingType redirectSettingType)
    {
        return await Task.Run(() =>
          {
              try
              {
                  var result = new List<UciRedirectSetting>();
                  // An empty filter string is used, with results sorted ascending by called
                  // number.
                  var redirectSettings = this.Requests?.getRedirectSettings(redirectSettingType, string.Empty, RedirectSettingProperties.calledNumber, OrderDirection.ASCENDING);
                  if (redirectSettings == null)
                      return null;
                  for (var i = 0; i < redirectSettings.size(); i++)
                  {
                      var uciRedirectSetting = new UciRedirectSetting((RedirectSetting)redirectSettings.get(i));
                      result.Add(uciRedirectSetting);
                  }

                  return result;
              }
              catch (Exception e) { Logger.Error(e); }

              return null;
          });
    }

    private void ClearCache()
    {
        lock (_lock)
            _uciRedirectSettings.Clear();
    }
}
