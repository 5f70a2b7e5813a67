/*
 * Lists the image folders that lookups search, one record per folder, and gathers them into a
 * single array so callers can probe every folder in turn.
 */
using System.Linq;
using System.Reflection;

namespace CYTEREN.UI.Various;

public record ImageCategory(string Folder)
{
    public static ImageCategory Calls => new ImageCategory("Calls");
    public static ImageCategory Chat => new ImageCategory("Chat");
    public static ImageCategory Common => new ImageCategory("Common");
    public static ImageCategory Conferences => new ImageCategory("Conferences");
    public static ImageCategory Faxes => new ImageCategory("Faxes");
    public static ImageCategory Lists => new ImageCategory("Lists");
    public static ImageCategory Logos => new ImageCategory("Logos");
    public static ImageCategory Settings => new ImageCategory("Settings");
    public static ImageCategory Local => new ImageCategory("Local");
    public static ImageCategory Workspaces => new ImageCategory("Workspaces");

    /// <summary>
    /// Collects every public static property whose type is ImageCategory; All itself is typed as an
    /// array, so the filter skips it. Records compare by value, so the fresh instance each getter
    /// returns still equals the stored one.
    /// </summary>
    public static ImageCategory[] All { get; } = typeof(ImageCategory).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Where(p => p.PropertyType == typeof(ImageCategory))
        .Select(p => (ImageCategory)p.GetValue(null)!)
        .ToArray();
}
