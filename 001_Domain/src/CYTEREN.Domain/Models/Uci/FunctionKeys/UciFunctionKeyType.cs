namespace CYTEREN.Domain.Models.Uci.FunctionKeys;

/// <summary>
/// In the order of the UCI function key types (LDG is a busy lamp field); after them the key types the function key widget tells apart.
/// </summary>
public enum UciFunctionKeyType
{
    /// <summary>
    /// Append new members at the end so the UCI types keep their positions.
    /// </summary>
    LDG,
    Number,
    Group,
    Device,
    Dnd,
    Busy,
    Park,
    ForwardBusy,
    ForwardIntern,
    ForwardExtern,
    ForwardImmediate,
    Pickup,
    Favorite,
    Field,
    Logoff,
    Entity,
    Chat,
    Forward,
    Xfer,
    Spy,
    Moh,
    Dtmf
}
