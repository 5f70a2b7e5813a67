// Stands in for ReactiveUI.Validation's extension methods: ValidationRule (the overloads the UI calls) adds a rule, with
// the message it shows while broken, to the view model's ValidationContext; IsValid() tells whether all rules hold.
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
        Add(viewModel, viewModel.WhenAnyValue(viewModelProperty).Select(value => (isPropertyValid(value), message)));

    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, Func<TViewModelProp, bool> isPropertyValid,
        Func<TViewModelProp, string> message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModel.WhenAnyValue(viewModelProperty).Select(value => State(value, isPropertyValid, message)));

    /// <summary>
    /// The property expression goes unused in this overload and the next, so the rule is tied to no
    /// property of the view model, unlike ReactiveUI.Validation, which links such a rule to that
    /// property.
    /// </summary>
    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, IObservable<bool> viewModelObservable, string message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable.Select(isValid => (isValid, message)));

    public static ValidationHelper ValidationRule<TViewModel, TViewModelProp, TValue>(this TViewModel viewModel,
        Expression<Func<TViewModel, TViewModelProp>> viewModelProperty, IObservable<TValue> viewModelObservable,
        Func<TValue, bool> isValidFunc, Func<TValue, string> messageFunc)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable.Select(value => State(value, isValidFunc, messageFunc)));

    public static ValidationHelper ValidationRule<TViewModel>(this TViewModel viewModel, IObservable<bool> viewModelObservable, string message)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        Add(viewModel, viewModelObservable.Select(isValid => (isValid, message)));

    public static IObservable<bool> IsValid<TViewModel>(this TViewModel viewModel)
        where TViewModel : IReactiveObject, IValidatableViewModel =>
        viewModel.ValidationContext.Valid;

    private static ValidationHelper Add(IValidatableViewModel viewModel, IObservable<(bool IsValid, string Message)> state) =>
        new(viewModel.ValidationContext, state);

    /// <summary>Whether the value is valid, and if not the message (asked for only then).</summary>
    private static (bool IsValid, string Message) State<TValue>(TValue value, Func<TValue, bool> isValid, Func<TValue, string> message) =>
        isValid(value) ? (true, string.Empty) : (false, message(value));
}
