// Stands in for ReactiveUI.Fody's [Reactive]: the in-solution weaver (stubs/ReactiveUI.Fody) turns the setter of an
// auto-property that carries it into this.RaiseAndSetIfChanged(ref backingField, value, "Property").
using System;

namespace ReactiveUI.Fody.Helpers;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ReactiveAttribute : Attribute
{
}
