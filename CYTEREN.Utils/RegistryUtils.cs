// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using Microsoft.Win32;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class RegistryUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const string WinAppKey = @"Software\CYTEREN\WinApp";
    private const string ImProvidersKey = @"Software\IM Providers";
    private const string ImProviderName = "Cyteren";
    private const string ImProviderClassId = "{42ADB043-9002-4F88-9A22-6B069870C494}";
    private const string AutostartKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string AutostartValue = "CYTEREN";
    private static readonly string[] Protocols = ["tel", "callto"];

    /// <summary>Publishes the integration API's endpoint for the Outlook add-in (HKCU\Software\CYTEREN\WinApp), or withdraws it (no registry elsewhere).</summary>
    public static void WriteWcfTcpBinding(string endpointAddress, bool isActive)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        using var key = Registry.CurrentUser.CreateSubKey(WinAppKey);
        key.SetValue("WcfTcpBinding", endpointAddress ?? string.Empty);
        key.SetValue("WcfTcpBindingActive", isActive ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>The instant messaging provider Office asks for presence (HKCU\Software\IM Providers\DefaultIMApp); empty if none.</summary>
    public static string GetImProvider()
    {
        using var key = Registry.CurrentUser.OpenSubKey(ImProvidersKey);
        return key?.GetValue("DefaultIMApp") as string ?? string.Empty;
    }

    /// <summary>The display name of the current instant messaging provider (its name if it has none).</summary>
    public static string GetImProviderName()
    {
        var provider = GetImProvider();
        using var key = string.IsNullOrEmpty(provider) ? null : Registry.CurrentUser.OpenSubKey($@"{ImProvidersKey}\{provider}");
        return key?.GetValue("FriendlyName") as string ?? provider;
    }

    /// <summary>
    /// <paramref name="register"/> enters this program as an instant messaging provider for Office (its COM server,
    /// NativeUtils.RegisterComObject); <paramref name="activate"/> makes it Office's provider, or stops it being that.
    /// </summary>
    public static void ActivateImProvider(bool register, bool activate)
    {
        try
        {
            if (register)
            {
                using var providerKey = Registry.CurrentUser.CreateSubKey($@"{ImProvidersKey}\{ImProviderName}");
                providerKey.SetValue("FriendlyName", "CYTEREN");
                providerKey.SetValue("GUID", ImProviderClassId);
                providerKey.SetValue("ProcessName", System.IO.Path.GetFileName(Environment.ProcessPath ?? string.Empty));
            }

            using var providersKey = Registry.CurrentUser.CreateSubKey(ImProvidersKey);
            if (activate)
            {
                providersKey.SetValue("DefaultIMApp", ImProviderName);
            }
            else if (GetImProvider() == ImProviderName)
            {
                providersKey.DeleteValue("DefaultIMApp", false);
            }
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>Lets links of the telephone protocols (tel:, callto:) start this program with the link as its argument.</summary>
    public static void RegisterProtocols()
    {
        try
        {
            foreach (var protocol in Protocols)
            {
                using var protocolKey = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{protocol}");
                protocolKey.SetValue(string.Empty, $"URL:{protocol}");
                protocolKey.SetValue("URL Protocol", string.Empty);
                using var commandKey = protocolKey.CreateSubKey(@"shell\open\command");
                commandKey.SetValue(string.Empty, $"\"{Environment.ProcessPath}\" \"%1\"");
            }
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>Starts the program with Windows (HKCU Run key), or no more; false if the registry refused.</summary>
    public static bool ConfigureAutostart(bool startAutomatically)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(AutostartKey);
            if (startAutomatically)
            {
                key.SetValue(AutostartValue, $"\"{Environment.ProcessPath}\"");
            }
            else
            {
                key.DeleteValue(AutostartValue, false);
            }

            return true;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return false;
        }
    }
}
