/*
 * Converts an enum value to a string using the TypeDescriptor converter for its type. Any
 * exception during conversion is logged and becomes an empty string, so it never reaches the
 * caller.
 */
using System;
using System.ComponentModel;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.UI.Utils;

public static class EnumUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    public static string? TryGetEnumDescription<T>(T enumValue) where T : Enum
    {
        try
        {
            TypeConverter typeConverter = TypeDescriptor.GetConverter(enumValue);

            return typeConverter.ConvertToString(enumValue);
        }
        catch (Exception e)
        {
            Logger.Error(e);

            return string.Empty;
        }
    }
}
