/*
 * Looks up hotkeys by type, checks a hotkey for changes, saves hotkeys, and registers or
 * unregisters them singly or all together.
 */
using CYTEREN.UI.Controls;

namespace CYTEREN.UI.Services.Hotkeys
{
    public interface IHotKeyService
    {
        HotKey GetHotkey(HotKeyType hotKeyType);

        bool IsHotkeyChanged(HotKey hotKey);

        void SaveHotkeys();

        bool RegisterHotKey(HotKey hotKey);
        
        void RegisterHotkeys();

        void UnregisterHotKeys();
    }
}
