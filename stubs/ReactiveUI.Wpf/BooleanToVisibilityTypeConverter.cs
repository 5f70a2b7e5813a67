// Stands in for ReactiveUI.WPF's BooleanToVisibilityTypeConverter and BooleanToVisibilityHint: converts a bool
// into Visible/Collapsed for bindings (Inverse swaps the two).
using System;
using System.Windows;

namespace ReactiveUI;

[Flags]
public enum BooleanToVisibilityHint
{
    None = 0,
    Inverse = 1,
}

public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
{
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

    public bool TryConvert(object from, Type toType, object conversionHint, out object result)
    {
        var visible = from is true;
        if (conversionHint is BooleanToVisibilityHint hint && hint.HasFlag(BooleanToVisibilityHint.Inverse))
        {
            visible = !visible;
        }

        result = visible ? Visibility.Visible : Visibility.Collapsed;
        return true;
    }
}
