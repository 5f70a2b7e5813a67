// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using Microsoft.Win32;

namespace CYTEREN.Utils;

public static class RegistryUtils
{
    private const string WinAppKey = @"Software\CYTEREN\WinApp";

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
}
