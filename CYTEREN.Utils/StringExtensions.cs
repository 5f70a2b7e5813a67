// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace CYTEREN.Utils;

public static class StringExtensions
{
    private static readonly string[] ImageExtensions = [".bmp", ".gif", ".ico", ".jpeg", ".jpg", ".png", ".tif", ".tiff"];
    private static readonly Regex ChatRoomNickName = new(@"^(.*) <([^<>\s]+@[^<>\s]+)>$");

    /// <summary>The items in double quotes, separated by ", ".</summary>
    public static string StringListToQuotedString(this List<string> values)
    {
        return string.Join(", ", (values ?? []).Select(value => "\"" + value + "\""));
    }

    /// <summary>The name without white space and the characters a Jabber ID's local part must not hold.</summary>
    public static string RemoveInvalidCharactersFromChatRoomName(this string chatRoomName)
    {
        return new string((chatRoomName ?? string.Empty).Where(c => !char.IsWhiteSpace(c) && !"\"&'/:<>@".Contains(c)).ToArray());
    }

    /// <summary>True if the text holds a letter: a name, not only a number.</summary>
    public static bool HasName(this string name)
    {
        return !string.IsNullOrEmpty(name) && name.Any(char.IsLetter);
    }

    /// <summary>Line breaks as Windows text controls show them (XMPP delivers bare line feeds).</summary>
    public static string FixSmackLineBreak(this string text)
    {
        return text?.Replace("\r\n", "\n").Replace("\n", "\r\n");
    }

    public static string GetSha512HashStringLower(this string text)
    {
        return Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
    }

    /// <summary>The user id (local part) of a Jabber ID such as "1234@host/resource"; empty if it has none.</summary>
    public static string GetUserIdFromJabberId(this string jabberId)
    {
        var at = jabberId?.IndexOf('@') ?? -1;
        return at < 0 ? string.Empty : jabberId.Substring(0, at);
    }

    /// <summary>The resource of a Jabber ID such as "room@host/resource"; empty if it has none.</summary>
    public static string GetResourceFromJabberId(this string jabberId)
    {
        var slash = jabberId?.IndexOf('/') ?? -1;
        return slash < 0 ? string.Empty : jabberId.Substring(slash + 1);
    }

    /// <summary>The name of a chat room nick name "Name &lt;user@host&gt;"; empty if it is not of that form.</summary>
    public static string GetDisplayNameFromChatRoomNickName(this string nickName)
    {
        return ChatRoomNickName.Match(nickName ?? string.Empty) is { Success: true } match ? match.Groups[1].Value : string.Empty;
    }

    /// <summary>The Jabber ID of a chat room nick name "Name &lt;user@host&gt;"; empty if it is not of that form.</summary>
    public static string GetRealJabberIdFromChatRoomNickName(this string nickName)
    {
        return ChatRoomNickName.Match(nickName ?? string.Empty) is { Success: true } match ? match.Groups[2].Value : string.Empty;
    }

    /// <summary>The XML of a stanza with the texts of its message bodies left out (for the log).</summary>
    public static string StripChatMessageBody(this string xml)
    {
        return Regex.Replace(xml ?? string.Empty, "(<body[^>]*>).*?(</body>)", "$1...$2", RegexOptions.Singleline);
    }

    public static bool IsImageFilename(this string fileName)
    {
        return !string.IsNullOrEmpty(fileName) && ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
    }

    public static bool IsMailAddressValid(this string mailAddress)
    {
        return MailAddress.TryCreate(mailAddress, out var address) && address.Address == mailAddress.Trim();
    }

    /// <summary>The version of the first four numbers ("7.2.1.42.20220129_014204" is 7.2.1.42); null if there are fewer.</summary>
    public static Version ParseVersion(this string version)
    {
        var parts = version?.Split('.') ?? [];
        var numbers = new int[4];
        for (var i = 0; i < numbers.Length; i++)
        {
            if (parts.Length <= i || !int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out numbers[i]))
            {
                return null;
            }
        }

        return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
    }
}
