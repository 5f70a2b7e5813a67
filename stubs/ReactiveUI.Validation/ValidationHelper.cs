// Stands in for ReactiveUI.Validation's ValidationHelper: one validation rule of a ValidationContext; disposing it
// removes the rule.
using System;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers;

public class ValidationHelper : IDisposable
{
    private readonly BehaviorSubject<bool> _isValid = new(true);
    private readonly ValidationContext _context;
    private readonly IDisposable _subscription;

    internal ValidationHelper(ValidationContext context, IObservable<bool> isValid)
    {
        _context = context;
        _subscription = isValid.Subscribe(_isValid.OnNext);
        context.Add(this);
    }

    internal IObservable<bool> IsValid => _isValid;

    public void Dispose()
    {
        _subscription.Dispose();
        _context.Remove(this);
    }
}
