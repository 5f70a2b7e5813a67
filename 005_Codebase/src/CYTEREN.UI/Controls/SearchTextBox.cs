using System.Windows;

namespace CYTEREN.UI.Controls;

/// <summary>
/// A text box for a search term, with a hint while it is empty.
/// </summary>
public class SearchTextBox : WatermarkTextBox
{
    /// <summary>
    /// Its own style key makes the theme's SearchTextBox style apply instead of the
    /// WatermarkTextBox style.
    /// </summary>
    static SearchTextBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
    }
}
