/*
 * Provides the Modules widget. A static descriptor gives its title, icon, content type and sizes.
 * Each instance keeps a UI-bound list of module view models sorted by name. The module service's
 * change set is turned into ModuleViewModel items, sorted and bound to Modules on the UI
 * scheduler. Disposing the widget ends that single subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using CYTEREN.Domain.Services.Module;
using CYTEREN.Domain.Services.Module.Models;
using CYTEREN.UI.Controls;
using CYTEREN.UI.Services.Workspaces.Models;
using CYTEREN.UI.Various;
using CYTEREN.UI.ViewModels.Widgets.Base;
using CYTEREN.UI.Models.Workspace;
using CYTEREN.Utils.Extensions;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using CYTEREN.Localization;
using Splat;

namespace CYTEREN.UI.ViewModels.Widgets.Modules;

public class ModulesViewModel : WidgetViewModel, IContent
{
    private bool _disposed;
    /// <summary>
    /// Shared by every instance. The default size is 6 high by 4 wide, and the minimum is 3 by 2.
    /// The filter and info content types are left null.
    /// </summary>
    public static AttachableInfo AttachableInfo { get; } = new AttachableInfo
    {
        Title                          = LocalizationResource.CommonModules,
        IconName                       = "module.svg",
        ImageCategory = ImageCategory.Common,
        WorkspaceFrameContentType      = WorkspaceFrameContentType.Modules,
        AttachableGroup                = AttachableGroup.Telephony,
        AttachableType                 = AttachableType.Button,
        WorkspaceFrameContentFilterType = null,
        WorkspaceFrameContentInfoType  = null,
        DefaultHeight                  = 6,
        DefaultWidth                   = 4,
        MinimalHeight                  = 3,
        MinimalWidth                   = 2
    };
    private readonly IDisposable _modulesSubscribe;

    private readonly ReadOnlyObservableCollection<ModuleViewModel> _modules;
    public ReadOnlyObservableCollection<ModuleViewModel> Modules => _modules;

    protected override void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _modulesSubscribe?.Dispose();
            }
            _disposed = true;
        }
        base.Dispose(disposing);
    }
    public ModulesViewModel(IOneHubModuleService? oneHubModuleService = null,
        IScheduler? scheduler = null)
    {
        // No metric is recorded here; each ModuleViewModel records its own.
        oneHubModuleService ??= Splat.Locator.Current.GetService<IOneHubModuleService>()!;

        // Null names sort as empty strings, so they come first. Marshalling to the UI scheduler
        // before Bind makes sure Modules changes only on that scheduler. A batch of more than 25
        // changes resets the list instead of applying each change. DisposeMany disposes each
        // ModuleViewModel when it is removed, and the rest when this subscription is disposed.
        _modulesSubscribe = oneHubModuleService.Connect()
            .Transform(module => new ModuleViewModel(module))
            .Sort(SortExpressionComparer<ModuleViewModel>.Ascending(x => x.ModuleProxy.Name ?? string.Empty))
            .ObserveOn(scheduler ?? RxApp.MainThreadScheduler)
            .Bind(out _modules, 25)
            .DisposeMany()
            .SubscribeWithErrorLogging(Logger, "Error in modules observable pipeline");
    }
}
