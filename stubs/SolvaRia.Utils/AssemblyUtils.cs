// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.IO;
using System.Reflection;

namespace SolvaRia.Utils.Utils;

public static class AssemblyUtils
{
    /// <summary>The version of the program (its entry assembly).</summary>
    public static Version Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

    /// <summary>The application's folder under the user's roaming application data (not created).</summary>
    public static string GetApplicationRoamingAppDataBase(string applicationName)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), applicationName);
    }

    /// <summary>The folder the application runs from.</summary>
    public static string ApplicationPath()
    {
        return AppContext.BaseDirectory;
    }

    /// <summary>The application's folder under the user's temporary folder; created if missing.</summary>
    public static string GetTempAppDataBase(string applicationName)
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), applicationName)).FullName;
    }
}
