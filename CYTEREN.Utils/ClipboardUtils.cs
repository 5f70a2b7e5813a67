// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

public static class ClipboardUtils
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const byte VirtualKeyControl = 0x11;
    private const byte VirtualKeyC = 0x43;
    private const uint KeyEventKeyUp = 0x0002;
    private const int MaxDialStringLength = 64;
    private static readonly char[] NumberSeparators = [' ', '\u00a0', '-', '/', '(', ')', '.', '\t', '\r', '\n'];

    /// <summary>
    /// The phone number on the clipboard (separators such as blanks, dashes and brackets left out); empty if the
    /// clipboard holds no number. <paramref name="copySelection"/> first copies the selection of the window in the
    /// foreground (Ctrl+C).
    /// </summary>
    public static string GetDialStringFromClipboard(bool copySelection = false)
    {
        try
        {
            if (copySelection)
            {
                keybd_event(VirtualKeyControl, 0, 0, UIntPtr.Zero);
                keybd_event(VirtualKeyC, 0, 0, UIntPtr.Zero);
                keybd_event(VirtualKeyC, 0, KeyEventKeyUp, UIntPtr.Zero);
                keybd_event(VirtualKeyControl, 0, KeyEventKeyUp, UIntPtr.Zero);
                Thread.Sleep(200);
            }

            var text = DispatcherUtils.Invoke(() => Clipboard.ContainsText() ? Clipboard.GetText() : string.Empty);
            var dialString = string.Concat(text.Trim().Split(NumberSeparators, StringSplitOptions.RemoveEmptyEntries));
            var isNumber = dialString.Length is > 0 and <= MaxDialStringLength &&
                           dialString.Select((c, i) => char.IsDigit(c) || c is '*' or '#' || (c == '+' && i == 0)).All(valid => valid) &&
                           dialString.Any(char.IsDigit);
            return isNumber ? dialString : string.Empty;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return string.Empty;
        }
    }

    public static void PutClipboardText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        try
        {
            DispatcherUtils.Invoke(() => Clipboard.SetText(text));
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    /// <summary>The image on the clipboard; null if it holds none.</summary>
    public static BitmapSource GetImage()
    {
        try
        {
            return DispatcherUtils.Invoke(() => Clipboard.ContainsImage() ? Clipboard.GetImage() : null);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return null;
        }
    }

    /// <summary>True while the key (a Win32 virtual key code) is held down.</summary>
    public static bool IsKeyPressed(int virtualKey)
    {
        return (GetAsyncKeyState(virtualKey) & 0x8000) != 0;
    }

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int virtualKey);

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);
}
