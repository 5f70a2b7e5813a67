/*
 * Actions that a HotKey can trigger; HotKeyTextBox keeps this value when recording a key.
 */
namespace CYTEREN.UI.Controls;

public enum HotKeyType
{
    ClipboardCall,
    DialSelectedText,
    ReturnCall,
    DisconnectCall,
    DialSelectedNumber,
    DialNumberFromClipboard,
    AcceptSoftphoneCall,
    DisconnectCurrentCall,
    ToggleWindow
}
