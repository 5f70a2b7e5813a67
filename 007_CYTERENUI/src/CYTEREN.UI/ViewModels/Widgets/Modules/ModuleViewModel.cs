/*
 * Wraps one module for display. Its single command activates the module if the proxy reports it
 * inactive, and deactivates it otherwise. The command uses the module service and the module id
 * captured at construction. Dispose releases the command and the proxy.
 */
using System.Reactive;
using System.Threading.Tasks;
using CYTEREN.Domain.Services.Module;
using CYTEREN.UI.Models;
using ReactiveUI;
using CYTEREN.UI.Models.Proxies;
using ILogger = NLog.ILogger;
using CYTEREN.Domain.Services.Module.Models;
using NLog;
using SolvaRia.Utils.Utils;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Modules;

public class ModuleViewModel : DisposableReactiveObject
{
    private          bool                _disposed;
    private readonly IOneHubModuleService _oneHubModuleService;
    private readonly string              _moduleId;
    private readonly Logger              _logger = NLogConfigurator.GetLogger4CurrentClass()!;

    public OneHubModuleProxy ModuleProxy { get; private set; }
    public ReactiveCommand<Unit, Unit> CommandToggleModule { get; }

    public ModuleViewModel(OneHubModule module, IOneHubModuleService? oneHubModuleService = null)
    {
        // The metric is recorded for each module view model, so a list that builds five modules
        // records it five times.
        SolvaRia.Utils.Utils.Tracking.TrackMetrics("WidgetType", "Modules");

        _oneHubModuleService = oneHubModuleService ?? Splat.Locator.Current.GetService<IOneHubModuleService>()!;

        _moduleId   = module.Id;
        ModuleProxy = new OneHubModuleProxy(module);

        CommandToggleModule = ReactiveCommand.CreateFromTask(ToggleModuleAsync);
    }

    private async Task ToggleModuleAsync()
    {
        // The state comes from the proxy, so the choice follows whatever the proxy last reported.
        if (ModuleProxy.IsActive)
        {
            _logger.Debug($"Deactivating module {ModuleProxy.Name} with ID: {_moduleId}");
            await _oneHubModuleService.DeactivateModuleAsync(_moduleId);
        }
        else
        {
            _logger.Debug($"Activating module {ModuleProxy.Name} with ID: {_moduleId}");
            await _oneHubModuleService.ActivateModuleAsync(_moduleId);
        }
    }

    /// <summary>
    /// The _disposed flag means the command and the proxy are released only once. The base class is
    /// still called on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                CommandToggleModule?.Dispose();
                ModuleProxy?.Dispose();
                ModuleProxy = null;
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
}
