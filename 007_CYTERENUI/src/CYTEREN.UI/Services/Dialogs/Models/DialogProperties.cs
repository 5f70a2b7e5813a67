/*
 * Optional dialog settings: each property is nullable, so a caller sets only what it needs, and a
 * default instance has every value null.
 */
namespace CYTEREN.UI.Services.Dialogs.Models;

public struct DialogProperties
{
    public string? Title { get; set; }
    public double? Width { get; set; }
    public double? MinWidth { get; set; }
    public double? Height { get; set; }
    public double? MinHeight { get; set; }
    public bool? AutoHeight { get; set; }
    public bool? Topmost { get; set; }
    public bool? CanResize { get; set; }
}
