/*
 * Holds the application settings in a static property, either injected through Load or read from
 * XML files. Loading tries settings.xml in the settings path first; if that yields nothing, it
 * falls back to the custom file, then the forced file, then defaults, and then overlays connection
 * values from a legacy user.config when one can be read. Save writes back to settings.xml only
 * when the held object is the concrete Settings type.
 */
using CYTEREN.Utils;
using SolvaRia.Utils.Utils;
using System.IO;
using CYTEREN.UI.Models;
using System.Xml.Linq;
using System.Linq;
using System;

namespace CYTEREN.UI.Various;

/// <summary>
/// Helper class for settings loading and saving.
/// </summary>
public static class SettingsManager
{
    private const string CustomSettingsFile = "customsettings.xml";
    // Used to enforce version updates to new version-independent settings location in C:\ProgramData
    private const string ForcedSettingsFile = "forcedsettings.xml";

    /// <summary>
    /// Stays null until Load runs; IsInitialized reports whether it has.
    /// </summary>
    public static ISettings Settings
    {
        get;
        private set;
    }

    public static bool IsInitialized => Settings is not null;

    /// <summary>
    /// Loads settings using predefined custom path if no other settings instance is provided.
    /// </summary>
    /// <param name="settings">Optional settings</param>
    public static void Load(ISettings? settings = null)
    {
        Settings = settings ?? LoadSettings();
    }

    /// <summary>
    /// Saves settings if they are serializable.
    /// </summary>
    public static void Save()
    {
        // Any other ISettings implementation passed to Load is never written to disk.
        if (Settings is not Settings serializableSettings)
        {
            return;
        }

        var settingsPath = CommonUtils.GetCombinedSettingsPath("settings.xml");
        XmlUtils.SaveXmlFile<Settings>(settingsPath, serializableSettings);
    }

    private static ISettings LoadSettings()
    {
        // The forced settings path is resolved against the base directory and passed to both the
        // primary and the custom load.
        var valueFilePath = CommonUtils.GetValidFilePath(CommonUtils.GetBaseDirectoryWithArgument(ForcedSettingsFile));
        var settingsPath = CommonUtils.GetCombinedSettingsPath("settings.xml");

        CreateSettingsDirectory();

        var result = XmlUtils.LoadXmlFile<Settings>(settingsPath, valueFilePath);

        // A readable settings.xml is returned at once, so the legacy overlay runs only on the
        // fallback path.
        if (result is not null)
        {
            return result;
        }

        // Fall back to custom settings, then forced settings, then defaults
        result = (Settings?)LoadCustomSettings(valueFilePath) ?? (Settings?)LoadForcedSettings(valueFilePath) ?? new Settings();
        // Any readable user.config returns true, even one with no matching entries; the fallback's
        // host, login, password and port override are then replaced by the empty defaults.
        if (AbsolutelyObsoleteTryGetOldConnectionSettings(out var networkHost, out var loginId, out var password, out var manualWebPortOverride, out var useSoftPhone))
        {
            result.NetworkHost = networkHost;
            result.LoginId = loginId;
            result.Password = password;
            result.ManualWebPortOverride = manualWebPortOverride;
            // The password is marked as saved only when the legacy file supplied a non-empty one.
            result.SavePassword = !string.IsNullOrEmpty(password);
            result.UseSoftPhone = useSoftPhone;
        }
        return result;
    }

    private static void CreateSettingsDirectory()
    {
        CommonUtils.TryCreateDirectoryIfNotExists(CommonUtils.GetSettingsPath());
    }

    private static ISettings? LoadCustomSettings(string forcedFilePath)
    {
        var customFilePath = CommonUtils.GetBaseDirectoryWithArgument(CustomSettingsFile);

        return XmlUtils.LoadXmlFile<Settings>(customFilePath, forcedFilePath);
    }

    private static ISettings? LoadForcedSettings(string forcedFilePath)
    {
        return XmlUtils.LoadXmlFile<Settings>(forcedFilePath);
    }

    [Obsolete("WIN-1531: Supporting update from legacy versions <=7.x should be removed with CYTEREN 9 or 10")]
    private static bool AbsolutelyObsoleteTryGetOldConnectionSettings(out string networkHost, out string loginId, out string password, out string manualWebPortOverride, out bool useSoftPhone)
    {
        // Defaults are set first so every early false return leaves the out values empty or
        // default.
        networkHost = String.Empty;
        loginId = String.Empty;
        password = String.Empty;
        manualWebPortOverride = String.Empty;
        useSoftPhone = Models.Settings.DefaultUseSoftPhone;

        try
        {
            // get old path to user.config in roaming app data
            var settingsFile = Path.Combine(AssemblyUtils.GetApplicationRoamingAppDataBase("App"), "user.config");
            if (!File.Exists(settingsFile))
            {
                // The second application data folder is tried only when the first has no
                // user.config.
                settingsFile = Path.Combine(AssemblyUtils.GetApplicationRoamingAppDataBase("UccClient"), "user.config");
                if (!File.Exists(settingsFile))
                {
                    return false;
                }
            }

            var doc = XDocument.Load(settingsFile);
            if (doc.Root is null)
            {
                return false;
            }

            // Element on the document returns the root only when the root itself carries this
            // name; otherwise nodes is null and the method returns false.
            var uccPropCollection = doc.Element("UccPropCollection");

            // Descendants walks every nesting level, not just the direct children.
            var nodes = uccPropCollection?.Descendants();
            if (nodes is null)
            {
                return false;
            }

            foreach (var settingsNode in nodes)
            {
                var nodeAttributes = settingsNode.Attributes().ToList();
                // Only elements with exactly three attributes count; by position, the first holds
                // the setting name and the third its value.
                if (nodeAttributes.Count != 3)
                {
                    continue;
                }

                var nodeName = nodeAttributes[0].Value;
                var nodeValue = nodeAttributes[2].Value;

                switch (nodeName)
                {
                    case "NetworkHost":
                        networkHost = nodeValue;
                        break;

                    case "LoginID":
                        loginId = nodeValue;
                        break;

                    case "ProtectedPassword":
                        // was used in settings.user file
                        password = nodeValue;
                        break;

                    case "ManualWebPortOverride":
                        manualWebPortOverride = nodeValue;
                        break;

                    case "UseSoftPhone":
                        // A value that does not parse as a bool leaves the default soft phone flag
                        // in place.
                        if (bool.TryParse(nodeValue, out var softphone))
                        {
                            useSoftPhone = softphone;
                        }
                        break;
                }
            }
        }
        catch
        {
            // Any exception while reading or parsing reports false, so the caller keeps the
            // fallback values.
            return false;
        }

        return true;
    }
}
