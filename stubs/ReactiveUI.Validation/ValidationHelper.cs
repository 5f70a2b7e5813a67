// Stands in for ReactiveUI.Validation's ValidationHelper: one validation rule of a ValidationContext, with the message it
// shows while it is broken; disposing it removes the rule.
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers;

public class ValidationHelper : IDisposable
{
    private readonly BehaviorSubject<(bool IsValid, string Message)> _state = new((true, string.Empty));
    private readonly ValidationContext _context;
    private readonly IDisposable _subscription;

    internal ValidationHelper(ValidationContext context, IObservable<(bool IsValid, string Message)> state)
    {
        _context = context;
        _subscription = state.Subscribe(_state.OnNext);
        context.Add(this);
    }

    internal IObservable<bool> IsValid => _state.Select(state => state.IsValid);

    internal IObservable<string> Message => _state.Select(state => state.IsValid ? string.Empty : state.Message ?? string.Empty);

    public void Dispose()
    {
        _subscription.Dispose();
        _context.Remove(this);
    }
}
