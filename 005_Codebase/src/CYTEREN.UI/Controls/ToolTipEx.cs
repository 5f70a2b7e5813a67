/*
 * Adds a bindable Header to ToolTip and overrides the default style key, so its look comes from a
 * style keyed to ToolTipEx rather than to ToolTip.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A tool tip with a header above its content.
/// </summary>
public class ToolTipEx : ToolTip
{
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        nameof(Header), typeof(object), typeof(ToolTipEx), new PropertyMetadata(null));

    static ToolTipEx()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolTipEx), new FrameworkPropertyMetadata(typeof(ToolTipEx)));
    }

    public object Header
    {
        get => GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }
}
