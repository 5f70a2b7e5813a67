// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class XmlUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();
    private static readonly ConcurrentDictionary<(Type, string), XmlSerializer> Serializers = new();

    /// <summary>
    /// Reads an object written by <see cref="SaveXmlFile{T}"/>; default if the file is missing or unreadable.
    /// Elements of the root of <paramref name="forcedValuesFilePath"/>, if that file exists, replace those of the file.
    /// </summary>
    public static T LoadXmlFile<T>(string filePath, string forcedValuesFilePath = null, string xmlRoot = null)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                return default;
            }

            var document = XDocument.Load(filePath);
            if (!string.IsNullOrEmpty(forcedValuesFilePath) && File.Exists(forcedValuesFilePath))
            {
                foreach (var forcedValue in XDocument.Load(forcedValuesFilePath).Root.Elements())
                {
                    document.Root.Element(forcedValue.Name)?.Remove();
                    document.Root.Add(forcedValue);
                }
            }

            using var reader = document.CreateReader();
            return (T)GetSerializer<T>(xmlRoot).Deserialize(reader);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, filePath);
            return default;
        }
    }

    public static void SaveXmlFile<T>(string filePath, T value, string xmlRoot = null)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            using var stream = File.Create(filePath);
            GetSerializer<T>(xmlRoot).Serialize(stream, value);
        }
        catch (Exception exception)
        {
            Logger.Error(exception, filePath);
        }
    }

    private static XmlSerializer GetSerializer<T>(string xmlRoot)
    {
        return Serializers.GetOrAdd((typeof(T), xmlRoot), key => key.Item2 == null
            ? new XmlSerializer(key.Item1)
            : new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));
    }
}
