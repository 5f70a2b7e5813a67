namespace CYTEREN.Domain.Models.Uci.FunctionKeys;

/// <summary>
/// In the order of the UCI function key types; LDG is a busy lamp field.
/// </summary>
public enum UciFunctionKeyType
{
    LDG,
    Number
}
