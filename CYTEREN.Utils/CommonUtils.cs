// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.IO;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class CommonUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>The path of a settings file in the user's CYTEREN settings folder (roaming application data).</summary>
    public static string GetCombinedSettingsPath(string fileName)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYTEREN", fileName);
    }

    /// <summary>True when every one of the files exists.</summary>
    public static bool FilesExists(this IEnumerable<string> filePaths)
    {
        return filePaths.All(File.Exists);
    }

    public static bool TryCreateDirectoryIfNotExists(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error(exception, path);
            return false;
        }
    }

    /// <summary>"First Last (Company)" as far as given; the name stands for first and last name when both are empty.</summary>
    public static string MakeDisplayName(string firstName, string lastName, string name, string company)
    {
        var displayName = $"{firstName} {lastName}".Trim();
        if (displayName.Length == 0)
        {
            displayName = name?.Trim() ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(company))
        {
            return displayName;
        }

        return displayName.Length == 0 ? company.Trim() : $"{displayName} ({company.Trim()})";
    }
}
