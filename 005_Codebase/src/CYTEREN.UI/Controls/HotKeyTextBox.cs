/*
 * Records a hot key by intercepting every key press. The box is read-only and shows
 * HotKey.ToString through the property callback. Each press either clears the key, is ignored as a
 * bare modifier, or builds a new HotKey that keeps the current HotKeyType.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A read-only text box that takes the key combination pressed in it as its <see cref="HotKey"/>;
/// Backspace or Delete without modifiers clears it.
/// </summary>
public class HotKeyTextBox : TextBox
{
    public static readonly DependencyProperty HotKeyProperty = DependencyProperty.Register(
        nameof(HotKey), typeof(HotKey), typeof(HotKeyTextBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            (d, e) => ((HotKeyTextBox)d).Text = e.NewValue?.ToString() ?? string.Empty));

    public HotKeyTextBox()
    {
        IsReadOnly = true;
        IsReadOnlyCaretVisible = false;
        IsUndoEnabled = false;
    }

    public HotKey HotKey
    {
        get => (HotKey)GetValue(HotKeyProperty);
        set => SetValue(HotKeyProperty, value);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        // The press is marked handled before anything else, so no key reaches the text box as
        // input or navigation.
        e.Handled = true;

        // While Alt is held, WPF reports Key.System and puts the actual key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        var modifiers = Keyboard.Modifiers;
        var hotKeyType = HotKey?.HotKeyType ?? default;

        // Back, Delete or Escape without modifiers clear the value to Key.None, which ToString
        // shows as empty text.
        if (modifiers == ModifierKeys.None && key is Key.Back or Key.Delete or Key.Escape)
        {
            HotKey = new HotKey(hotKeyType, Key.None, ModifierKeys.None);
            return;
        }

        // A modifier or similar key pressed alone keeps the current value; the combination is
        // taken when the main key follows.
        if (key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift
            or Key.LWin or Key.RWin or Key.Clear or Key.OemClear or Key.Apps)
        {
            return;
        }

        HotKey = new HotKey(hotKeyType, key, modifiers);
    }
}
