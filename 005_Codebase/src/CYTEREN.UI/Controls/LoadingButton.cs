/*
 * Blocks clicks while IsLoading is true by coercing IsHitTestVisible to false. Changing IsLoading
 * re-runs that coercion, and setting IsLoading back to false restores the value IsHitTestVisible
 * was given.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A button that shows that its action is running (<see cref="IsLoading"/>) and cannot be clicked meanwhile.
/// </summary>
public class LoadingButton : Button
{
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
        nameof(IsLoading), typeof(bool), typeof(LoadingButton),
        new FrameworkPropertyMetadata(false, (d, _) => d.CoerceValue(IsHitTestVisibleProperty)));

    static LoadingButton()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingButton), new FrameworkPropertyMetadata(typeof(LoadingButton)));
        // The coercion passes the requested value through only while the button is not loading.
        IsHitTestVisibleProperty.OverrideMetadata(typeof(LoadingButton),
            new UIPropertyMetadata(true, null, (d, value) => !((LoadingButton)d).IsLoading && (bool)value));
    }

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
}
