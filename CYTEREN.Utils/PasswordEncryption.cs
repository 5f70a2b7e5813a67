// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace CYTEREN.Utils;

/// <summary>
/// The login secrets. Active Directory logins send the password itself (the server checks it against the directory).
/// Others send no password: the XMPP/UCI secret is hex(SHA-256("loginId:password")), the REST secret
/// hex(SHA-256("nonce:" + XMPP secret)) with the nonce the server gave; hex is lower case, text is UTF-8.
/// </summary>
public static class PasswordEncryption
{
    public static string GetXmppSecret(string loginId, SecureString password, bool isActiveDirectoryLogin)
    {
        var plainPassword = StringFromSecureString(password) ?? string.Empty;
        return isActiveDirectoryLogin ? plainPassword : Sha256Hex(loginId + ":" + plainPassword);
    }

    public static string GetRestSecret(string loginId, string nonce, SecureString password, bool isActiveDirectoryLogin)
    {
        var xmppSecret = GetXmppSecret(loginId, password, isActiveDirectoryLogin);
        return isActiveDirectoryLogin ? xmppSecret : Sha256Hex(nonce + ":" + xmppSecret);
    }

    public static SecureString StringToSecureString(string value)
    {
        var secureString = new SecureString();
        foreach (var character in value ?? string.Empty)
        {
            secureString.AppendChar(character);
        }

        secureString.MakeReadOnly();
        return secureString;
    }

    public static string StringFromSecureString(SecureString value)
    {
        if (value == null)
        {
            return null;
        }

        var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
        try
        {
            return Marshal.PtrToStringUni(pointer);
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        }
    }

    /// <summary>
    /// The text encrypted for the current Windows user (DPAPI), as base 64, for storing in the settings. DPAPI is Windows' own:
    /// elsewhere (the tests on Linux; the program runs on Windows only) the text is only base-64 encoded.
    /// </summary>
    public static string Protect(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        return Convert.ToBase64String(OperatingSystem.IsWindows() ? ProtectForUser(bytes) : bytes);
    }

    public static string ProtectSecureString(SecureString value)
    {
        return Protect(StringFromSecureString(value));
    }

    /// <summary>The text of <see cref="Protect"/>; null if it is empty or cannot be decrypted (another user, damaged).</summary>
    public static SecureString UnProtectToSecureString(string protectedValue)
    {
        if (string.IsNullOrEmpty(protectedValue))
        {
            return null;
        }

        try
        {
            var bytes = Convert.FromBase64String(protectedValue);
            return StringToSecureString(Encoding.UTF8.GetString(OperatingSystem.IsWindows() ? UnprotectForUser(bytes) : bytes));
        }
        catch (Exception exception) when (exception is CryptographicException or FormatException or PlatformNotSupportedException)
        {
            return null;
        }
    }

    // Apart, so that only Windows loads the DPAPI assembly.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static byte[] ProtectForUser(byte[] bytes) => ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static byte[] UnprotectForUser(byte[] bytes) => ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);

    private static string Sha256Hex(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
