namespace CYTEREN.Domain.Models.Uci.FunctionKeys;

/// <summary>
/// In the order of the UCI function key states; after them the state the function key widget shows for a key held on this device.
/// </summary>
public enum UciFunctionKeyState
{
    /// <summary>
    /// Keep the UCI states first in their order; append new values last.
    /// </summary>
    Idle,
    Ringing,
    Busy,
    ConnectedOnCurrentDevice
}
