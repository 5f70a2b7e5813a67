// Stands in for ReactiveUI.Fody's [ObservableAsProperty]: the in-solution weaver (stubs/ReactiveUI.Fody) gives the
// property a field "$Property" of type ObservableAsPropertyHelper<T>; once ToPropertyEx has set it, the getter returns its Value.
using System;

namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ObservableAsPropertyAttribute : Attribute
{
}
