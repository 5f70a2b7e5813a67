using System;
using System.ComponentModel;
using System.Reflection;

namespace CYTEREN.Localization;

public static class EnumExtensions
{
    /// <summary>The (localized) description of the enum value, or its name where it has none.</summary>
    public static string GetEnumDescription(this Enum value)
    {
        // A value that names no single member, such as combined flags, has no field, so its name
        // is returned.
        DescriptionAttribute? attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>(false);

        return string.IsNullOrEmpty(attribute?.Description) ? value.ToString() : attribute.Description;
    }
}
