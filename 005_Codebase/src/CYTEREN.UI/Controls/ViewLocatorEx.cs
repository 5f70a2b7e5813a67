using ReactiveUI;

namespace CYTEREN.UI.Controls;

/// <summary>
/// The view locator that the controls use before ReactiveUI's default one (set by the Bootstrapper).
/// </summary>
public static class ViewLocatorEx
{
    /// <summary>
    /// Null until set; ReactiveContentControl then uses only ReactiveUI's locator.
    /// </summary>
    public static IViewLocator Current { get; set; }
}
