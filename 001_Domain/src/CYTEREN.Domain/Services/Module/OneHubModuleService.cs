/*
 * Wraps each UCI module in one OneHubModule, keyed by id, that follows the UCI module's name and
 * active state, and hands activation and deactivation to the UCI module service. The wrapper table
 * and the lazily resolved UCI service are shared by every Connect subscription, so repeated
 * subscriptions see the same wrapper objects.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using NLog;
using CYTEREN.Domain.Models.Uci.Module;
using CYTEREN.Domain.Services.Module.Models;
using CYTEREN.Domain.Services.Uci.Interfaces;
using CYTEREN.Domain.Utils;

namespace CYTEREN.Domain.Services.Module;

/// <summary>The modules of the PBX (e.g. a night service) as the UCI module service keeps them, switched through it.</summary>
public class OneHubModuleService : IOneHubModuleService
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Weak table: the same UCI module maps to the same wrapper for as long as it lives, however
    /// often it passes through Connect.
    /// </summary>
    private readonly ConditionalWeakTable<UciModule, OneHubModule> _modules = new();
    private IUciModuleService? _uciModuleService;

    public OneHubModuleService(IUciModuleService? uciModuleService = null)
    {
        _uciModuleService = uciModuleService;
    }

    /// <summary>
    /// Resolved on first use when none was passed to the constructor, then kept.
    /// </summary>
    private IUciModuleService UciModuleService => _uciModuleService ??= _uciModuleService.EnsureService();

    public IObservable<IChangeSet<OneHubModule, string>> Connect() =>
        UciModuleService.Connect().Transform(uciModule => _modules.GetValue(uciModule, CreateModule)).AddKey(module => module.Id);

    public async Task ActivateModuleAsync(string moduleId) => await SetModuleStateAsync(moduleId, true);

    public async Task DeactivateModuleAsync(string moduleId) => await SetModuleStateAsync(moduleId, false);

    private async Task SetModuleStateAsync(string moduleId, bool isActive)
    {
        // A refused switch is only logged as a warning; the caller's task still completes
        // normally.
        if (!await UciModuleService.TrySetModuleState(moduleId, isActive))
        {
            Logger.Warn($"Module {moduleId} not switched to {isActive}");
        }
    }

    private static OneHubModule CreateModule(UciModule uciModule)
    {
        var module = new OneHubModule { Id = uciModule.Id, Visible = true };
        // Visible is set only at creation. StartWith feeds the current name and state at once, so
        // the wrapper is filled before it is returned.
        uciModule.NameChanged.StartWith(uciModule.Name).Subscribe(name => module.Name = name);
        uciModule.IsActiveChanged.StartWith(uciModule.IsActive).Subscribe(isActive => module.IsActive = isActive);
        return module;
    }
}
