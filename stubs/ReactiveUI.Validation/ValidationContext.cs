// Stands in for ReactiveUI.Validation's ValidationContext: holds the validation rules of a view model;
// Valid tells (at once on subscription, then on every change) whether all of them hold, Text the messages of those broken.
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Helpers;

namespace ReactiveUI.Validation.Contexts;

public class ValidationContext : IDisposable
{
    private readonly BehaviorSubject<ImmutableList<ValidationHelper>> _rules = new(ImmutableList<ValidationHelper>.Empty);

    public ValidationContext(IScheduler scheduler = null)
    {
        var valid = _rules
            .Select(rules => rules.IsEmpty
                ? Observable.Return(true)
                : rules.Select(rule => rule.IsValid).CombineLatest(states => states.All(state => state)))
            .Switch()
            .DistinctUntilChanged();
        Valid = scheduler is null ? valid : valid.ObserveOn(scheduler);
        Text = _rules
            .Select(rules => rules.IsEmpty
                ? Observable.Return(string.Empty)
                : rules.Select(rule => rule.Message).CombineLatest(messages => string.Join(Environment.NewLine, messages.Where(message => message.Length > 0))))
            .Switch()
            .DistinctUntilChanged();
    }

    public IObservable<bool> Valid { get; }

    internal IObservable<string> Text { get; }

    internal void Add(ValidationHelper rule) => _rules.OnNext(_rules.Value.Add(rule));

    internal void Remove(ValidationHelper rule) => _rules.OnNext(_rules.Value.Remove(rule));

    public void Dispose()
    {
        foreach (var rule in _rules.Value)
        {
            rule.Dispose();
        }

        _rules.OnCompleted();
    }
}
