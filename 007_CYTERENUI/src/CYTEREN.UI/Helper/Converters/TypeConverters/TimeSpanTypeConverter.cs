using System;
using ReactiveUI;
using CYTEREN.Utils;

namespace CYTEREN.UI.Helper.Converters.TypeConverters;

/// <summary>Shows a duration as "mm:ss" ("h:mm:ss" from one hour on); nothing for none.</summary>
public class TimeSpanTypeConverter : IBindingTypeConverter
{
    /// <summary>
    /// Claims TimeSpan and TimeSpan? to string with affinity 10, and returns 0 for all other pairs.
    /// </summary>
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        (fromType == typeof(TimeSpan) || fromType == typeof(TimeSpan?)) && toType == typeof(string) ? 10 : 0;

    public bool TryConvert(object from, Type toType, object conversionHint, out object result)
    {
        // A null value gives an empty string. TimeSpan.Zero is still formatted.
        result = from is TimeSpan timeSpan ? timeSpan.TimespanToString() : string.Empty;
        return true;
    }
}
