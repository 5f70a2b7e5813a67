namespace CYTEREN.UI.Controls;

/// <summary>
/// What finished a selection of a suggestion list. Names that callers use for the same input share a value.
/// </summary>
public enum EventCause
{
    None,
    ListitemSelected,
    Select = ListitemSelected,
    SelectAfterEdit,
    Mouse,
    /// <summary>
    /// A check for Mouse also matches ByMouse, ClickInsidePopup and ItemClicked, since these are
    /// equal values.
    /// </summary>
    ByMouse = Mouse,
    ClickInsidePopup = Mouse,
    ItemClicked = Mouse,
    ItemDoubleClicked,
    MouseUp,
    KeyboardReturn,
    ByKeyboard = KeyboardReturn,
    KeyPressEnter = KeyboardReturn,
    EnterPressed = KeyboardReturn,
    TabPressed,
    EscapePressed,
    LostFocus
}
