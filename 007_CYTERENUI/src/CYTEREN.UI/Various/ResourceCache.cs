/*
 * Reads the WPF resource archive embedded in this assembly once, in the static constructor, and
 * keeps every key in a hash set. Exists normalizes a relative path and checks membership, so
 * resource checks never touch the file system.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;

namespace CYTEREN.UI.Various;

/// <summary>
/// cached all available resources in this assembly for quick lookup.
/// </summary>
public static class ResourceCache
{
    private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    private static readonly HashSet<string> ResourcePaths;

    static ResourceCache()
    {
        ResourcePaths = new();
        // We assume the xaml.g.resources archive to be present
        // For enumeration of files resources instead of searching actual filepaths
        var assembly = Assembly.GetExecutingAssembly();
        // The archive name is the assembly's simple name plus ".g.resources", e.g. assembly "X"
        // gives "X.g.resources".
        var resourceName = $"{assembly.GetName().Name}.g.resources";
        using var stream = assembly.GetManifestResourceStream(resourceName);
        if (stream is null)
        {
            // An exception thrown from a static constructor surfaces as a
            // TypeInitializationException on every later use of the class.
            throw new InvalidOperationException($".g.resources file '{resourceName}' not found in assembly");
        }
        using var reader = new ResourceReader(stream);
        foreach (System.Collections.DictionaryEntry resource in reader)
        {
            if (resource.Key is string key)
            {
                Logger.Trace($"Add {key} to resource path cache");
                ResourcePaths.Add(key);
            }
        }
    }

    public static bool Exists(string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            return false;
        }

        Logger.Trace($"Check for existing path {relativePath}");
        // Keys are compared in lowercase with forward slashes, e.g. "Resources\Images\Chat\a.svg"
        // becomes "resources/images/chat/a.svg"; only leading forward slashes are trimmed, because
        // trimming happens before the replacement.
        var normalizedPath = relativePath
                .TrimStart('/')
                .Replace('\\', '/')
                .ToLowerInvariant();

        var exists =  ResourcePaths.Contains(normalizedPath);

        Logger.Trace($"Path exists: {exists}");

        return exists;
    }
}
