/*
 * Keeps a reactive cache of the module instances reported over the UCI connection, and lets
 * callers switch a module on or off. On connect the cache is cleared and refilled from
 * getModuleInstances, but only when the connection grants the module permission; the service then
 * subscribes to state changes of the fetched ids. On disconnect the cache is emptied. Later
 * state-change and removal events go through the base class's Enqueue and update or drop cached
 * entries by instance id, while subscribers watch the cache through Connect as DynamicData change
 * sets.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using DynamicData;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using java.util;
using CYTEREN.Domain.Models.Uci.Module;
using CYTEREN.Domain.Services.Events.Interfaces;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Uci;

public class UciModuleService : UciService<UciModuleInstanceEvents, UciModuleInstanceRequests>, IUciModuleService
{
    /// <summary>
    /// Shared by the load on connect, the queued event handlers and Connect subscribers; items are
    /// added only by CacheModulesAsync.
    /// </summary>
    private readonly ISourceList<UciModule> _uciModules;

    public UciModuleService(IUciConnectionService? uciConnectionService = null, IEventService? eventService = null, string? agentName = null)
        : base(uciConnectionService, eventService, agentName)
    {
        _uciModules = new SourceList<UciModule>();

        BeginQueueing();
    }

    #region UciModuleService

    public IObservable<IChangeSet<UciModule>> Connect()
    {
        return _uciModules.Connect();
    }

    public async Task<bool> TrySetModuleState(string moduleId, bool isActive)
    {
        return await Task.Run(() =>
        {
            try
            {
                // Returns false only when the request throws; with Requests null the call is
                // skipped and true is still returned. The single id is wrapped in a Java linked
                // list because the request takes a list of ids.
                var ids = new List<string> { moduleId };
                Requests?.setModuleInstanceState(UciUtils.ConvertToJavaLinkedList(ids), java.lang.Boolean.valueOf(isActive));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }

            return true;
        });
    }

    #endregion UciModuleService

    #region UciModuleInstanceEvents

    [ExcludeFromCodeCoverage]
    public void moduleInstanceStateChanged(ModuleInstance mi)
    {
        // Handled through Enqueue rather than inline; an already cached module with this instance
        // id is updated in place.
        Enqueue(() => CreateOrUpdateUciModuleAsync(mi));
    }

    [ExcludeFromCodeCoverage]
    public void moduleInstanceRemoved(string str)
    {
        Enqueue(() => RemoveUciModuleAsync(str));
    }

    [ExcludeFromCodeCoverage]
    public void moduleSubscriptionsTerminated()
    {
        Logger.Debug("");
    }

    #endregion UciModuleInstanceEvents

    #region UciService

    protected override void OnConnect()
    {
        base.OnConnect();
        // Refills the cache on every connect; the load starts by clearing, so a reconnect does not
        // duplicate entries.
        CacheModulesAsync().Await();
    }

    protected override void OnDisconnect()
    {
        base.OnDisconnect();
        ClearCache();
    }

    #endregion UciService
        
        
    #region Private Methods

    private async Task CacheModulesAsync()
    {
        ClearCache();

        if (UciConnectionService == null)
        {
            return;
        }

        // Without this permission the cache stays empty and no state subscription is made.
        var hasPermission = UciConnectionService.IsPermissionGranted("fkey_module_key");

        if (!hasPermission)
        {
            Logger.Debug("Don't cache modules, permission fkey_module_key not granted.");
            return;
        }

        try
        {
            Logger.Trace("Try get modules");
            var modules = Requests?.getModuleInstances();
            var uciModules = new List<UciModule>();

            if (modules == null)
            {
                Logger.Debug("Requests is null or getModuleInstances() returned null");
                return;
            }

            if (modules.size() <= 0)
            {
                Logger.Debug("getModuleInstances() returned an empty list");
                return;
            }

            // The cache was just cleared and the built modules are added only after the loop, so
            // each lookup misses and a new UciModule is built for every instance.
            for (var idx = 0; idx < modules.size(); idx++)
            {
                var module = (ModuleInstance)modules.get(idx);
                var uciModule = await CreateOrUpdateUciModuleAsync(module);
                uciModules.Add(uciModule);
            }

            var moduleIds = uciModules.Select(x => x.Id).ToList();
            // Subscribes for exactly the fetched ids, then adds all modules in one batch so
            // subscribers get a single change set; an exception before this point leaves the cache
            // empty.
            Requests?.subscribeForModuleInstanceState(UciUtils.ConvertToJavaLinkedList(moduleIds));
            _uciModules.AddRange(uciModules);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private void ClearCache()
    {
        Logger.Trace("");
        _uciModules.Clear();
    }

    private async Task<UciModule> CreateOrUpdateUciModuleAsync(ModuleInstance module)
    {
        return await Task.Run(() =>
        {
            var moduleId = module.getInstanceUUID();

            // On a hit the cached module is updated in place and returned; on a miss a new
            // UciModule is returned, which this method does not add to the cache.
            return TryGetExistingUciModule(moduleId, out var uciModule)
                    ? UpdateUciModule(uciModule!, module)
                    : CreateUciModule(module);
        });
    }

    private async Task RemoveUciModuleAsync(string moduleId)
    {
        await Task.Run(() =>
        {
            // An id that is not cached is ignored.
            if (TryGetExistingUciModule(moduleId, out var uciModule))
            {
                _uciModules.Remove(uciModule!);
            }
        });
    }

    private bool TryGetExistingUciModule(string moduleId, [NotNullWhen(true)] out UciModule? uciModule)
    {
        uciModule = null;

        try
        {
            // SingleOrDefault throws when two cached modules share the id; that is logged and
            // reported as not found, as is a cached module with a null Id.
            uciModule = _uciModules.Items.SingleOrDefault(b => b.Id.Equals(moduleId));
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            return false;
        }

        return uciModule != null;
    }

    private UciModule UpdateUciModule(UciModule uciModule, ModuleInstance module)
    {
        uciModule.Update(module);
        return uciModule;
    }

    private UciModule CreateUciModule(ModuleInstance module)
    {
        return new UciModule(module);
    }

    #endregion Private Methods
}
