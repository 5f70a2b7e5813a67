// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYTEREN.Utils.Extensions;

public static class TextExtensions
{
    private const string LocalizationPrefix = "loc.";
    private static readonly Regex Secrets = new("(\"(?:token|password|secret)\"\\s*:\\s*\")[^\"]*(\")", RegexOptions.IgnoreCase);

    /// <summary>The text shortened to <paramref name="maxLength"/> characters, the last of them an ellipsis.</summary>
    public static string ClipString(this string text, int maxLength)
    {
        if (text == null || text.Length <= maxLength)
        {
            return text;
        }

        return maxLength <= 1 ? text.Substring(0, Math.Max(0, maxLength)) : text.Substring(0, maxLength - 1) + "\u2026";
    }

    /// <summary>True if the text names a localized string ("loc.Key").</summary>
    public static bool HasLocalizationIdentifier(this string text)
    {
        return text?.Contains(LocalizationPrefix, StringComparison.Ordinal) == true;
    }

    /// <summary>The key of a localized string's name "loc.Key".</summary>
    public static string RemoveLocalizationPrefix(this string text)
    {
        return text?.StartsWith(LocalizationPrefix, StringComparison.Ordinal) == true ? text.Substring(LocalizationPrefix.Length) : text;
    }

    /// <summary>The JSON text with the values of "token", "password" and "secret" left out (for the log).</summary>
    public static string FilterTokenAndPassword(this string json)
    {
        return json == null ? null : Secrets.Replace(json, "$1***$2");
    }

    /// <summary>The last segment of the path ("/icons/phone.svg" gives "phone.svg").</summary>
    public static string GetLastSegment(this Uri uri)
    {
        return uri?.Segments.LastOrDefault()?.TrimEnd('/') ?? string.Empty;
    }

    /// <summary>The pairs as text, one "key: value" a line (for the clipboard).</summary>
    public static string ToReadableString(this IDictionary<string, string> values)
    {
        return values == null ? string.Empty : string.Join(Environment.NewLine, values.Select(pair => $"{pair.Key}: {pair.Value}"));
    }
}
