using System;
using System.Reactive.Disposables;

namespace CYTEREN.UI.Helper.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>Hands each value of <paramref name="source"/> to <paramref name="onNext"/> until <paramref name="cleanUp"/> is disposed.</summary>
        public static void Track<T>(this IObservable<T> source, Action<T> onNext, CompositeDisposable cleanUp)
        {
            // cleanUp owns the subscription. Disposing it, or adding to an already disposed one,
            // ends the subscription.
            cleanUp.Add(source.Subscribe(onNext));
        }
    }
}
