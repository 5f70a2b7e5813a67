using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace CYTEREN.Localization;

/// <summary>
/// Represents a localized description attribute
/// </summary>
public class EnumLocalizationAttribute : DescriptionAttribute
{
    private readonly string _resourceKey;
    private readonly ResourceManager _resourceManager;

    public override string Description
    {
        get
        {
            // Looked up on every read, so the text follows the current
            // LocalizationResource.Culture after a culture switch.
            string s = _resourceManager.GetString(_resourceKey, LocalizationResource.Culture);
            // A missing or blank entry shows as the key in double brackets, e.g.
            // "[[Status_Open]]", so untranslated values stay visible.
            return string.IsNullOrWhiteSpace(s)
                ? string.Format(CultureInfo.CurrentCulture, "[[{0}]]", _resourceKey)
                : s;
        }
    }

    /// <summary>
    /// Gets an instance of type <see cref="EnumLocalizationAttribute"/>
    /// </summary>
    /// <param name="resourceKey"></param>
    /// <param name="resourceType"></param>
    public EnumLocalizationAttribute(string resourceKey, System.Type resourceType)
    {
        _resourceKey = resourceKey;
        _resourceManager = new ResourceManager(resourceType);
    }
}
