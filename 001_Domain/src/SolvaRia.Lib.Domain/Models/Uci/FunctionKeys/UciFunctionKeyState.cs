namespace CYTEREN.Domain.Models.Uci.FunctionKeys;

/// <summary>
/// In the order of the UCI function key states.
/// </summary>
public enum UciFunctionKeyState
{
    Idle,
    Ringing,
    Busy
}
