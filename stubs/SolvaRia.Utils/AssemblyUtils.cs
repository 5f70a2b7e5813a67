// Replaces the maker's SolvaRia.Utils library (not served): written from its callers in this repository only.
using System;
using System.IO;

namespace SolvaRia.Utils.Utils;

public static class AssemblyUtils
{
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
