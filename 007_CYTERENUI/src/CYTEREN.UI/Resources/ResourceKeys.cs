/*
 * Supplies the keys by which themed colors, brushes and animations are found in resource
 * dictionaries. Every key is a ComponentResourceKey built from this type and an id equal to the
 * field name via nameof, so XAML can reach it through x:Static or through ComponentResourceKey
 * markup with the same type and id string, and both forms yield equal keys. The fields only name
 * resources; the values they map to live in the dictionaries that use these keys.
 */
using System.Windows;

namespace CYTEREN.UI.Resources;

public static class ResourceKeys
{
    // base
    public static readonly ResourceKey Base100Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base100Color));
    /// <summary>
    /// ComponentResourceKey equality compares the type and the id, so each id must stay unique in
    /// this class; a repeated name would make two fields address the same resource.
    /// </summary>
    public static readonly ResourceKey Base210Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base210Color));
    public static readonly ResourceKey Base300Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base300Color));
    public static readonly ResourceKey Base400Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base400Color));
    public static readonly ResourceKey Base500Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base500Color));
    public static readonly ResourceKey Base600Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base600Color));
    public static readonly ResourceKey Base620Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base620Color));
    public static readonly ResourceKey Base700Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base700Color));

    // primary
    public static readonly ResourceKey Primary500Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary500Color));
    /// <summary>
    /// Renaming a field changes its id through nameof, which breaks any XAML lookup that spells the
    /// old id as a literal ResourceId.
    /// </summary>
    public static readonly ResourceKey Primary600Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary600Color));
    public static readonly ResourceKey Primary700Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary700Color));
    public static readonly ResourceKey Primary1100Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary1100Color));

    // warning
    public static readonly ResourceKey Warning100Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning100Color));
    public static readonly ResourceKey Warning300Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning300Color));
    public static readonly ResourceKey Warning800Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning800Color));

    // confirmation
    public static readonly ResourceKey Confirmation400Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation400Color));
    /// <summary>
    /// Each key instance is created once when the class is first used and shared by every
    /// reference; lookups rely on equality, not identity, so a fresh ComponentResourceKey with the
    /// same type and id matches too.
    /// </summary>
    public static readonly ResourceKey Confirmation500Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation500Color));
    public static readonly ResourceKey Confirmation600Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation600Color));

    // signal
    public static readonly ResourceKey Signal500Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Signal500Color));

    // queue
    public static readonly ResourceKey Queue500Color = new ComponentResourceKey(typeof(ResourceKeys), nameof(Queue500Color));


    // base
    public static readonly ResourceKey Base100 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base100));
    /// <summary>
    /// This set reuses the palette names without the Color suffix; since the ids differ, each is a
    /// separate key from its Color counterpart, and a dictionary must define both for both to
    /// resolve.
    /// </summary>
    public static readonly ResourceKey Base210 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base210));
    public static readonly ResourceKey Base300 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base300));
    public static readonly ResourceKey Base400 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base400));
    public static readonly ResourceKey Base500 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base500));
    public static readonly ResourceKey Base600 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base600));
    public static readonly ResourceKey Base620 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base620));
    public static readonly ResourceKey Base700 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Base700));

    // primary
    public static readonly ResourceKey Primary500 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary500));
    public static readonly ResourceKey Primary600 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary600));
    public static readonly ResourceKey Primary700 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary700));
    public static readonly ResourceKey Primary1100 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Primary1100));

    // warning
    public static readonly ResourceKey Warning100 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning100));
    /// <summary>
    /// The fields are typed as ResourceKey so callers can pass them straight to FindResource,
    /// SetResourceReference or DynamicResource.
    /// </summary>
    public static readonly ResourceKey Warning300 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning300));
    public static readonly ResourceKey Warning800 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Warning800));

    // confirmation
    public static readonly ResourceKey Confirmation400 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation400));
    public static readonly ResourceKey Confirmation500 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation500));
    public static readonly ResourceKey Confirmation600 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Confirmation600));

    // signal
    public static readonly ResourceKey Signal500 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Signal500));

    // queue
    public static readonly ResourceKey Queue500 = new ComponentResourceKey(typeof(ResourceKeys), nameof(Queue500));


    // Resource Brushes
    // Button ConfirmationGradient Background
    public static readonly ResourceKey ConfirmationGradient = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(ConfirmationGradient));

    /// <summary>
    /// Hover and pressed variants are separate keys, so a style must reference each state
    /// explicitly; a key with no entry is simply not found where it is used.
    /// </summary>
    public static readonly ResourceKey ConfirmationGradientHover = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(ConfirmationGradientHover));

    public static readonly ResourceKey ConfirmationGradientPressed = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(ConfirmationGradientPressed));

    // Button WarningGradient Background
    public static readonly ResourceKey WarningGradient = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(WarningGradient));

    public static readonly ResourceKey WarningGradientHover = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(WarningGradientHover));

    /// <summary>
    /// Like every key here, it only names the resource; what kind of object it resolves to depends
    /// on the dictionary entry stored under it.
    /// </summary>
    public static readonly ResourceKey WarningGradientPressed = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(WarningGradientPressed));


    // Animations
    public static readonly ResourceKey ShowTextBoxAnimation = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(ShowTextBoxAnimation));

    /// <summary>
    /// The type argument also sets the assembly whose theme dictionaries the lookup searches, so
    /// moving ResourceKeys to another assembly changes where all these keys resolve.
    /// </summary>
    public static readonly ResourceKey HideTextBoxAnimation = new ComponentResourceKey(typeof(ResourceKeys),
        nameof(HideTextBoxAnimation));
}
