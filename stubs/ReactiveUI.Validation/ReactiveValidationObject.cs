// Stands in for ReactiveUI.Validation's ReactiveValidationObject: a ReactiveObject with its own ValidationContext.
using System.Reactive.Concurrency;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers;

public abstract class ReactiveValidationObject : ReactiveObject, IValidatableViewModel
{
    protected ReactiveValidationObject(IScheduler scheduler = null) => ValidationContext = new ValidationContext(scheduler);

    public ValidationContext ValidationContext { get; }
}
