using System.Windows.Controls;

namespace CYTEREN.UI.Controls;

/// <summary>
/// The program's button.
/// </summary>
public class ButtonEx : Button
{
}
