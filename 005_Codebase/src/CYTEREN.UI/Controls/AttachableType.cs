namespace CYTEREN.UI.Controls;

/// <summary>
/// How a workspace content may be attached to a workspace grid.
/// </summary>
public enum AttachableType
{
    /// <summary>
    /// GridEx marks an attachable active on attach only for Once.
    /// </summary>
    Normal,
    Once,
    SingleAttach,
    Unclosable,
    Widget,
    RegularWidget,
    Button,
    Content,
    Docking,
    Document,
    Embedded,
    EntityList2Header,
    Template,
    Window
}
