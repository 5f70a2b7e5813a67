// Stands in for ReactiveUI.WPF's platform registrations. ReactiveUI 20.1.1 finds this class by the name
// "ReactiveUI.Wpf.Registrations" in the assembly "ReactiveUI.Wpf" when it initialises, and lets it register the
// WPF services; the interface it implements is internal to ReactiveUI, which grants this assembly name access.
using System;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;
using Splat;

namespace ReactiveUI.Wpf;

public class Registrations : IWantsToRegisterStuff
{
    public void Register(Action<Func<object>, Type> registerFunction)
    {
        registerFunction(() => new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
        registerFunction(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        registerFunction(() => new BooleanToVisibilityTypeConverter(), typeof(IBindingTypeConverter));
        registerFunction(() => new AutoDataTemplateBindingHook(), typeof(IPropertyBindingHook));

        // The main thread scheduler posts to the dispatcher of the WPF application once there is one
        // (a unit test runner keeps the scheduler that ReactiveUI gives it).
        if (ModeDetector.InUnitTestRunner())
        {
            return;
        }

        RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() =>
            Application.Current is { } application
                ? new SynchronizationContextScheduler(new DispatcherSynchronizationContext(application.Dispatcher))
                : throw new InvalidOperationException("There is no WPF application yet."));
    }
}
