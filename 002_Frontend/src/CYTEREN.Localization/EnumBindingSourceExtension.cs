using System;
using System.Windows.Markup;

namespace CYTEREN.Localization;

/// <summary>
/// Provides an enum type as resource extension
/// Usage in xaml: ItemsSource="{Binding Source={localization:EnumBindingSource {x:Type myLocalization:MyEnum}}}"
/// </summary>
public class EnumBindingSourceExtension : MarkupExtension
{
    /// <summary>
    /// The enum type
    /// </summary>
    public Type EnumType { get; }

    /// <summary>
    /// Gets an instance of type <see cref="EnumBindingSourceExtension"/>
    /// </summary>
    /// <param name="enumType"></param>
    public EnumBindingSourceExtension(Type enumType)
    {
        // Checked here so that a wrong x:Type fails when the XAML is parsed, rather than later
        // inside Enum.GetValues.
        if (null == enumType || !enumType.IsEnum)
        {
            throw new Exception("EnumType must not be null and of type Enum");
        }

        EnumType = enumType;
    }

    /// <inheritdoc/>
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        Enum.GetValues(EnumType);
}
