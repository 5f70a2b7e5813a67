using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace CYTEREN.Localization;

/// <summary>
/// Provides methods for handling the application localization
/// </summary>
public class LocalizationManager
{
    private static readonly bool FoundCultures;
    private static ObjectDataProvider? _resourceProvider;

    /// <summary>
    /// Cached after the first successful lookup. While there is no Application, it stays null and
    /// is looked up again on the next use.
    /// </summary>
    private static ObjectDataProvider? ResourceProvider =>
        _resourceProvider ??=
            (ObjectDataProvider?)Application.Current?.FindResource("LocalizationResource");

    /// <summary>
    /// List of all supported localization
    /// </summary>
    public static List<CultureInfo> SupportedCultures { get; }

    /// <summary>
    /// Creates an instance of type <see cref="LocalizationManager"/>
    /// </summary>
    static LocalizationManager()
    {
        SupportedCultures = new List<CultureInfo>();

        if (FoundCultures)
        {
            return;
        }

        // A subdirectory counts as a supported culture only if it is named after a culture and
        // holds this assembly's satellite file, e.g. X.dll gives X.resources.dll.
        string[] directories = Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory);

        foreach (string directory in directories)
        {
            try
            {
                DirectoryInfo directoryInfo = new(directory);

                // Throws CultureNotFoundException, an ArgumentException, for names that are not
                // cultures. The catch below skips those directories.
                CultureInfo culture = CultureInfo.GetCultureInfo(directoryInfo.Name);

                string fileName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location)
                                  + ".resources.dll";

                if (directoryInfo.GetFiles(fileName).Length > 0)
                {
#pragma warning disable CA1416
                    SupportedCultures.Add(culture);
#pragma warning restore CA1416
                }
            }
            catch (ArgumentException)
            {
                // Current directory is not a locale directory
            }
        }

        FoundCultures = true;
    }

    /// <summary>
    /// Use this function to change the culture at runtime in an application
    /// </summary>
    /// <param name="cultureInfo"></param>
    public static void ChangeCulture(CultureInfo cultureInfo)
    {
        LocalizationResource.Culture = ValidateCulture(cultureInfo);
        Thread.CurrentThread.CurrentUICulture = ValidateCulture(cultureInfo);
        Thread.CurrentThread.CurrentCulture = ValidateCulture(cultureInfo);
        // Refresh makes bindings to the provider read their strings again in the new culture.
        ResourceProvider?.Refresh();
    }

    /// <summary>
    /// Get a LocalizationResource
    /// </summary>
    /// <returns>A local resource instance</returns>
    public static LocalizationResource GetLocalizationResource() => new();

    /// <summary>
    /// The match is exact, so "de-DE" falls back to "en" even when only "de" is listed.
    /// </summary>
    private static CultureInfo ValidateCulture(CultureInfo cultureInfo) =>
        SupportedCultures.Contains(cultureInfo) ? cultureInfo : new CultureInfo("en");
}
