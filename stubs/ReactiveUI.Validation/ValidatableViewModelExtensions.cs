// Stands in for ReactiveUI.Validation's extension methods: ValidationRule (the overloads the UI calls) adds a rule to
// the view model's ValidationContext; IsValid() tells whether all rules hold. The messages are taken as the callers
// pass them; nothing in the UI reads them back.
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;

namespace ReactiveUI.Validation.Extensions;

public static class ValidatableViewModelExtensions
{
    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, Func<TViewModelProp, bool> isPropertyValid, string message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModel.WhenAnyValue(viewModelProperty).Select(isPropertyValid));

    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, Func<TViewModelProp, bool> isPropertyValid,
        Func<TViewModelProp, string> message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModel.WhenAnyValue(viewModelProperty).Select(isPropertyValid));

    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, IObservable<bool> viewModelObservable, string message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable);

    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp, TValue>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, IObservable<TValue> viewModelObservable,
        Func<TValue, bool> isValidFunc, Func<TValue, string> messageFunc)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable.Select(isValidFunc));

    public static ValidationHelper ValidationRule<TViewModel>(this TViewModel viewModel, IObservable<bool> viewModelObservable, string message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable);

    public static IObservable<bool> IsValid<TViewModel>(this TViewModel viewModel)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        viewModel.ValidationContext.Valid;

    private static ValidationHelper Add(IValidatableViewModel viewModel, IObservable<bool> isValid) =>
        new(viewModel.ValidationContext, isValid);
}
