/*
 * Holds one hot key setting. Equality and hashing compare the action type, key and modifiers, so
 * two instances with the same three values match as dictionary keys, and ToString renders the
 * combination for display.
 */
using System.Windows.Input;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A key with its modifier keys that triggers a hot key action.
/// </summary>
public class HotKey : IEquatable<HotKey>
{
    public HotKeyType HotKeyType { get; set; }
    public Key Key { get; set; }
    public ModifierKeys Modifiers { get; set; }

    public HotKey()
    {
    }

    public HotKey(HotKeyType hotKeyType, Key key, ModifierKeys modifiers)
    {
        HotKeyType = hotKeyType;
        Key = key;
        Modifiers = modifiers;
    }

    public bool Equals(HotKey other)
    {
        return other is not null && HotKeyType == other.HotKeyType && Key == other.Key && Modifiers == other.Modifiers;
    }

    public override bool Equals(object obj) => Equals(obj as HotKey);

    public override int GetHashCode() => HashCode.Combine(HotKeyType, Key, Modifiers);

    public override string ToString()
    {
        // Key.None means no hot key is set; it is shown as empty text, whatever the modifiers.
        if (Key == Key.None)
        {
            return string.Empty;
        }

        // Modifiers come in the fixed order Ctrl, Shift, Alt, Win before the key; for example,
        // Control|Shift with Key.F5 gives "Ctrl+Shift+F5".
        var parts = new List<string>();
        if (Modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
        if (Modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
        if (Modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
        if (Modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
        parts.Add(Key.ToString());
        return string.Join("+", parts);
    }
}
