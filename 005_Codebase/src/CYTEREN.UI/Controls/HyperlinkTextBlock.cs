using System.Windows.Controls;

namespace CYTEREN.UI.Controls;

/// <summary>
/// The text block of a chat message.
/// </summary>
public class HyperlinkTextBlock : TextBlock
{
}
