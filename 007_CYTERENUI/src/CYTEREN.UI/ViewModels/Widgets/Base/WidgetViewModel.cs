using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using NLog;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.ViewModels.Widgets.Base;

/// <summary>
/// Abstract base class for all widget viewModels
/// </summary>
public abstract class WidgetViewModel : CYTEREN.UI.Models.DisposableReactiveObject, IActivatableViewModel
{
    protected static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>
    /// Gets or sets if an error occured while the viewmodel was initialized
    /// </summary>
    [Reactive]
    public bool ErrorOccured { get; set; } = false;

    /// <summary>
    /// True if the viewModel was activated
    /// </summary>
    [Reactive]
    public bool WasActivated { get; set; } = false;

    /// <summary>
    /// True if the viewModel was activated at least once
    /// </summary>
    public IObservable<bool> ActivatedOnce { get; }

    public ViewModelActivator Activator { get; } = new ViewModelActivator();

    protected WidgetViewModel()
    {
        // Take(1) emits true once on the first activation and then completes. Replay(1) with
        // RefCount shares one source subscription, so a later subscriber still receives that true.
        ActivatedOnce = this.WhenAnyValue(vm => vm.WasActivated)
            .Where(wasActivated => wasActivated == true)
            .Take(1)
            .Replay(1)
            .RefCount();

        this.WhenActivated(disposable =>
        {
            // WasActivated is not reset on deactivation, and the registered disposable does
            // nothing.
            WasActivated = true;
            Disposable.Create(() =>
            {
            }).DisposeWith(disposable);
        });
    }
}
