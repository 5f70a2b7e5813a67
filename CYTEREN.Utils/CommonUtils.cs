// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class CommonUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const string FaxShortcutName = "CYTEREN Fax.lnk";

    /// <summary>The path of a settings file in the user's CYTEREN settings folder (roaming application data).</summary>
    public static string GetCombinedSettingsPath(string fileName)
    {
        return Path.Combine(GetSettingsPath(), fileName);
    }

    /// <summary>The user's CYTEREN settings folder (roaming application data).</summary>
    public static string GetSettingsPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CYTEREN");
    }

    /// <summary>The path below the program's folder.</summary>
    public static string GetBaseDirectoryWithArgument(string relativePath)
    {
        return Path.Combine(AppContext.BaseDirectory, relativePath);
    }

    /// <summary>The path if the file exists, else null.</summary>
    public static string GetValidFilePath(string filePath)
    {
        return !string.IsNullOrEmpty(filePath) && File.Exists(filePath) ? filePath : null;
    }

    /// <summary>A new unique id that may stand in file names: a GUID in URL-safe base 64 without padding.</summary>
    public static string GetBase64EncodedGuid()
    {
        return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('/', '_').Replace('+', '-');
    }

    /// <summary>The absolute address of the text, "https://" put in front if it names no scheme; null if it is none.</summary>
    public static Uri CreateValidUri(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var trimmed = text.Trim();
        if (!trimmed.Contains("://", StringComparison.Ordinal))
        {
            trimmed = "https://" + trimmed;
        }

        return Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) ? uri : null;
    }

    /// <summary>The address of a file path or URL; null if the text is none.</summary>
    public static Uri CreateUri(string text)
    {
        return Uri.TryCreate(text, UriKind.Absolute, out var uri) ? uri : null;
    }

    /// <summary>The folder of the file that the file path or file URL names.</summary>
    public static string GetFolderPathFromUri(string text)
    {
        var uri = CreateUri(text);
        return Path.GetDirectoryName(uri is { IsFile: true } ? uri.LocalPath : text);
    }

    /// <summary>The language of the culture as web servers take it (two letters, e.g. "de"); "en" if none.</summary>
    public static string GetHttpLanguageCode(CultureInfo culture)
    {
        var language = (culture ?? CultureInfo.CurrentUICulture).TwoLetterISOLanguageName;
        return string.IsNullOrEmpty(language) || language == "iv" ? "en" : language;
    }

    /// <summary>
    /// True if the number matches one of the patterns (separated by ";" or ","): "*" stands for any digits, "?" for one;
    /// blanks are ignored.
    /// </summary>
    public static bool DoesPhoneNumberMatchPattern(string patterns, string phoneNumber)
    {
        var number = (phoneNumber ?? string.Empty).Replace(" ", string.Empty);
        foreach (var pattern in (patterns ?? string.Empty).Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var regex = "^" + Regex.Escape(pattern.Replace(" ", string.Empty)).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            if (Regex.IsMatch(number, regex))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Writes the image as PNG file; false if that failed.</summary>
    public static bool TryCreateFileFromImage(string filePath, BitmapSource image)
    {
        try
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using var stream = File.Create(filePath);
            encoder.Save(stream);
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error(exception, filePath);
            return false;
        }
    }

    /// <summary>Asks a yes/no question: true for yes, false for no, null if the box was closed without answer or could not be shown.</summary>
    public static bool? TryShowQuestionMessageBox(string message, string caption)
    {
        try
        {
            return DispatcherUtils.Invoke(() => MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question)) switch
            {
                MessageBoxResult.Yes => true,
                MessageBoxResult.No => false,
                _ => null
            };
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return null;
        }
    }

    /// <summary>Puts "CYTEREN Fax" into the user's "Send to" menu: files sent there are started as "-fax file ..." (CommandLine.FaxCommandLineArgs).</summary>
    public static void AddFaxPrinterShortcut()
    {
        try
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType == null)
            {
                return;
            }

            dynamic shell = Activator.CreateInstance(shellType);
            dynamic shortcut = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), FaxShortcutName));
            shortcut.TargetPath = Environment.ProcessPath;
            shortcut.Arguments = "-fax";
            shortcut.Save();
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>
    /// Tells the fax printer which command to run for a printed document ("-faxprinter pdf txt", CommandLine.FaxPrinterCommandLineArgs),
    /// in HKCU\Software\CYTEREN\WinApp, value FaxPrinterCommand; <paramref name="configure"/> false leaves it as it is.
    /// </summary>
    public static void ApplyFaxPrinterConfiguration(bool configure)
    {
        if (!configure)
        {
            return;
        }

        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(@"Software\CYTEREN\WinApp");
            key.SetValue("FaxPrinterCommand", $"\"{Environment.ProcessPath}\" -faxprinter");
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>True when every one of the files exists.</summary>
    public static bool FilesExists(this IEnumerable<string> filePaths)
    {
        return filePaths.All(File.Exists);
    }

    public static bool TryCreateDirectoryIfNotExists(string path)
    {
        try
        {
            Directory.CreateDirectory(path);
            return true;
        }
        catch (Exception exception)
        {
            Logger.Error(exception, path);
            return false;
        }
    }

    /// <summary>"First Last (Company)" as far as given; the name stands for first and last name when both are empty.</summary>
    public static string MakeDisplayName(string firstName, string lastName, string name, string company)
    {
        var displayName = $"{firstName} {lastName}".Trim();
        if (displayName.Length == 0)
        {
            displayName = name?.Trim() ?? string.Empty;
        }

        if (string.IsNullOrWhiteSpace(company))
        {
            return displayName;
        }

        return displayName.Length == 0 ? company.Trim() : $"{displayName} ({company.Trim()})";
    }
}
