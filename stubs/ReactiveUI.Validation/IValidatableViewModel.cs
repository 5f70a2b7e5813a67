// Stands in for ReactiveUI.Validation's IValidatableViewModel: a view model that owns a ValidationContext.
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Abstractions;

public interface IValidatableViewModel
{
    ValidationContext ValidationContext { get; }
}
