/*
 * Plugs into ReactiveUI's property-observation lookup and claims only plain types from CYTEREN.UI
 * namespaces that have no change notification of their own. ReactiveUI asks each registered
 * ICreatesObservableForProperty for an affinity and uses the highest bidder. This resolver bids 1
 * for such types and 0 for everything else. For the properties it wins, it emits one initial
 * change and then stays silent.
 */
using ReactiveUI;
using Splat;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace CYTEREN.UI.Helper
{
    public class CustomPropertyResolver : ICreatesObservableForProperty, IEnableLogger
    {
        /// <summary>
        /// The checks run in order, so a CYTEREN.UI type that implements IReactiveObject,
        /// INotifyPropertyChanged or ICommand, or derives from DependencyObject, still gets 0.
        /// Before-change observation is never claimed. Example: a plain class in
        /// CYTEREN.UI.ViewModels gets 1, and a type in System.Windows.Controls gets 0.
        /// </summary>
        public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
        {
            if (type == null)
            {
                return 0;
            }

            if (beforeChanged)
            {
                return 0;
            }

            if (typeof(IReactiveObject).IsAssignableFrom(type))
            {
                // If the object is already an IRO, we don't need to generate
                // change notifications
                return 0;
            }

            if (typeof(INotifyPropertyChanged).IsAssignableFrom(type))
            {
                // same as above
                return 0;
            }

            if (typeof(DependencyObject).IsAssignableFrom(type))
            {
                // No need to generate change notifications for DependencyObjects.
                return 0;
            }

            if (typeof(ICommand).IsAssignableFrom(type))
            {
                // No need to generate change notifications for Commands
                return 0;
            }

            // A type with no namespace gives an empty string, which matches none of the prefixes
            // and ends at the final 0. The comparisons are ordinal, so case must match exactly.
            var typeName = type.Namespace ?? string.Empty;
            if (typeName.StartsWith("ReactiveUI", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("System.Windows", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("java.", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("javax.", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("org.jivesoftware.", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("org.jxmpp.", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("ikvm.", StringComparison.Ordinal))
                return 0;

            if (typeName.StartsWith("CYTEREN.UI", StringComparison.Ordinal))
                return 1;

            return 0;
        }

        /// <inheritdoc />
        public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, System.Linq.Expressions.Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
        {
            // One ObservedChange carrying sender and expression with a null value is scheduled on
            // RxApp.MainThreadScheduler. It is followed by a stream that never emits again and
            // never completes, so observers get no later updates. propertyName and the flags are
            // not used.
            return Observable.Concat(
                Observable.Return(new ObservedChange<object, object>(sender, expression, null),
                    RxApp.MainThreadScheduler),
                Observable.Never<IObservedChange<object, object>>());
        }
    }
}
