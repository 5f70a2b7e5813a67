// Stands in for ReactiveUI.Validation's ViewForExtensions: BindValidation shows the messages of the view model's broken
// validation rules, one a line, in a property of the view (set on the UI thread).
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI.Validation.Abstractions;

namespace ReactiveUI.Validation.Extensions;

public static class ViewForExtensions
{
    public static IDisposable BindValidation<TView, TViewModel, TViewProperty>(this TView view, TViewModel viewModel,
        Expression<Func<TView, TViewProperty>> viewProperty)
        where TView : class, IViewFor<TViewModel>
        where TViewModel : class, IReactiveObject, IValidatableViewModel =>
        viewModel.ValidationContext.Text.ObserveOn(RxApp.MainThreadScheduler).BindTo(view, viewProperty);
}
