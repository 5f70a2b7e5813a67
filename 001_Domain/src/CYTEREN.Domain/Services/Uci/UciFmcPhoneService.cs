/*
 * Keeps an observable cache of FMC phones from UCI and exposes save and delete requests. A queued
 * fetch fills the cache when an observer connects or the UCI connection comes up. Each
 * fmcPhonesChangedEvent callback replaces it wholesale, and a disconnect clears it. Fetching is
 * skipped until some observer has called Connect, unless the caller asks to ignore that. Every
 * request first passes the same permission check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using DynamicData;
using CYTEREN.Domain.Models.Phone;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Uci
{
    public class UciFmcPhoneService : UciService<UciFmcPhoneEvents, UciFmcPhoneRequests>, IUciFmcPhoneService, UciFmcPhoneEvents
    {
        /// <summary>
        /// Set by Connect and never reset here. It gates queued fetches, so nothing is requested
        /// before anyone observes the cache.
        /// </summary>
        private bool _observerConnected;
        /// <summary>
        /// Serializes Connect and every edit of the cache.
        /// </summary>
        private readonly object _lock = new();
        private readonly SourceList<UciFmcPhone> _cachedFmcPhones = new();
        
        public UciFmcPhoneService(IUciConnectionService uciConnectionService = null,
            IEventService eventService = null,
            string agentName = null) :
            base(uciConnectionService, eventService, agentName)
        {
            BeginQueueing();
        }

        /// <summary>
        /// The flag is set before the fetch is queued so the queued SetFmcPhonesAsync passes the
        /// observer check. The returned stream starts with the current cache contents, then
        /// receives each replacement.
        /// </summary>
        public IObservable<IChangeSet<UciFmcPhone>> Connect()
        {
            lock (_lock)
            {
                Logger.Trace($"Connect observer to data source");
                _observerConnected = true;
                Enqueue(SetFmcPhonesAsync);
                return _cachedFmcPhones.Connect();
            }
        }

        /// <summary>
        /// Returns null when no observer is connected and ignoreConnectedObserver is false, or when
        /// permission is missing. Returns an empty list if the request throws. When Requests is
        /// null, the conversion receives null and its exception is caught, so the empty list
        /// created below is returned.
        /// </summary>
        public async Task<List<UciFmcPhone>> GetFmcPhonesAsync(bool ignoreConnectedObserver)
        {
            return await Task.Run(() =>
            {
                var fmcPhones = new List<UciFmcPhone>();
                try
                {
                    if (!_observerConnected && !ignoreConnectedObserver)
                    {
                        Logger.Trace("Don't get FMC phones, no observer connected.");
                        return default;
                    }

                    if (!IsPermissionGranted("ifmc"))
                    {
                        return default;
                    }

                    Logger.Info("");
                    var javaFmcPhones = Requests?.getFmcPhones();
                    fmcPhones = ConvertFmcPhones(javaFmcPhones);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
                return fmcPhones;
            });
        }

        public async Task SaveFmcPhoneAsync(UciFmcPhone uciFmcPhone)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (!IsPermissionGranted("ifmc"))
                    {
                        return;
                    }
                    var fmcPhone = UciUtils.ConvertFmcPhone(uciFmcPhone);
                    Requests?.saveFmcPhone(fmcPhone);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }

        public async Task DeleteFmcPhoneAsync(UciFmcPhone uciFmcPhone)
        {
            await Task.Run(() =>
            {
                try
                {
                    if (!IsPermissionGranted("ifmc"))
                    {
                        return;
                    }
                    var fmcPhone = UciUtils.ConvertFmcPhone(uciFmcPhone);
                    Requests?.deleteFmcPhone(fmcPhone);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }

        public void fmcPhonesChangedEvent(java.util.List fmcPhones)
        {
            if (fmcPhones == null)
            {
                return;
            }

            // Unlike a queued fetch, an empty list here does clear the cache, because the
            // callback's list replaces the contents as is.
            var uciFmcPhones = ConvertFmcPhones(fmcPhones);
            SetFmcPhoneCache(uciFmcPhones);
        }

        protected override void OnConnect()
        {
            base.OnConnect();
            // Refreshes the cache after each connect; nothing is fetched if no observer has
            // connected yet.
            Enqueue(SetFmcPhonesAsync);
        }

        protected override void OnDisconnect()
        {
            base.OnDisconnect();
            // Clearing publishes an empty change set, so observers drop the phones from the lost
            // connection.
            ClearFmcPhoneCache();
        }

        private List<UciFmcPhone> ConvertFmcPhones(java.util.List fmcPhones)
        {
            var uciFmcPhones = new List<UciFmcPhone>();
            for (var i = 0; i < fmcPhones.size(); i++)
            {
                // Each element is cast to the UCI FmcPhone type and wrapped; the caller must pass
                // a non-null list.
                var fmcPhone = new UciFmcPhone((de.cyteren.integration.uci.java.v30.types.FmcPhone)fmcPhones.get(i));
                uciFmcPhones.Add(fmcPhone);
            }

            return uciFmcPhones;
        }
        
        private async Task SetFmcPhonesAsync()
        {
            var uciFmcPhones = await GetFmcPhonesAsync(false);
            // Null and empty results both leave the cache untouched, so a skipped or failed fetch
            // does not wipe phones already shown. Only the change callback or a disconnect can
            // empty it.
            if (uciFmcPhones is not { Count: > 0 })
            {
                return;
            }
            SetFmcPhoneCache(uciFmcPhones);
        }

        private void SetFmcPhoneCache(List<UciFmcPhone> uciFmcDevices)
        {
            lock (_lock)
            {
                // Clear and AddRange inside one Edit produce a single change set, so subscribers
                // never see the cache empty between the two steps. Passing null just clears it.
                _cachedFmcPhones.Edit(innerList =>
                {
                    innerList.Clear();
                    if (uciFmcDevices != null)
                    {
                        innerList.AddRange(uciFmcDevices);
                    }
                });
            }
        }

        private void ClearFmcPhoneCache()
        {
            Logger.Trace("");
            SetFmcPhoneCache(null);
        }
    }
}
