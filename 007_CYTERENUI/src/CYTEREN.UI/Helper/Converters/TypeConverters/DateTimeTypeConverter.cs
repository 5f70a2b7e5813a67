using System;
using System.Globalization;
using ReactiveUI;

namespace CYTEREN.UI.Helper.Converters.TypeConverters;

/// <summary>Shows a date in the short date format of the current culture; nothing for none.</summary>
public class DateTimeTypeConverter : IBindingTypeConverter
{
    /// <summary>
    /// Affinity 10 claims DateTime and DateTime? to string. Returning 0 leaves every other pair to
    /// other converters.
    /// </summary>
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        (fromType == typeof(DateTime) || fromType == typeof(DateTime?)) && toType == typeof(string) ? 10 : 0;

    public bool TryConvert(object from, Type toType, object conversionHint, out object result)
    {
        // default(DateTime) counts as no date and shows empty, as null does.
        result = from is DateTime dateTime && dateTime != default ? dateTime.ToString("d", CultureInfo.CurrentCulture) : string.Empty;
        return true;
    }
}
