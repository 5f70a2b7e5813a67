using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace CYTEREN.Localization;

/// <summary>
/// A converter to map enum to localized description
/// </summary>
public class EnumLocalizationConverter : EnumConverter
{
    /// <summary>
    /// Gets an instance of type <see cref="EnumLocalizationConverter"/>
    /// </summary>
    /// <param name="type"></param>
    public EnumLocalizationConverter(System.Type type)
        : base(type)
    {
    }

    /// <summary>
    /// Converts a value to the specified value type
    /// </summary>
    /// <param name="context">Provides format context</param>
    /// <param name="culture">Specifies culture info for conversation</param>
    /// <param name="value">The value to convert</param>
    /// <param name="destinationType">The target type</param>
    /// <returns>
    /// The converted value of type <paramref name="destinationType"/> or the original value
    /// </returns>
    public override object? ConvertTo(
        ITypeDescriptorContext? context,
        CultureInfo? culture,
        object? value,
        Type? destinationType)
    {
        if (destinationType != typeof(string))
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }

        // Each enum member is a public static field of that name. A combined flags value or an
        // undefined number has no such field, so it goes to the base converter.
        FieldInfo? fi = value?.GetType().GetField(value.ToString() ?? string.Empty);
        if (fi is null)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }

        // Only the first DescriptionAttribute counts. EnumLocalizationAttribute derives from it,
        // so its localized Description is found here too.
        DescriptionAttribute[] attributes =
            (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

        // Without a description, or with an empty one, the member name is shown.
        return attributes.Length == 0 || string.IsNullOrEmpty(attributes[0].Description)
            ? value!.ToString()
            : attributes[0].Description;
    }
}
