// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.ComponentModel;
using System.Reflection;

namespace CYTEREN.Utils;

public static class EnumExtensions
{
    /// <summary>The text of the value's <see cref="DescriptionAttribute"/>, else its name.</summary>
    public static string GetEnumDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());

        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
