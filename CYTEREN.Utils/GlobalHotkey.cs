// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils;

/// <summary>A system-wide hot key (Win32 RegisterHotKey) of the UI thread; the callback runs when it is pressed, until disposed.</summary>
public sealed class GlobalHotkey : IDisposable
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    private const int WmHotkey = 0x0312;
    private const int ModNoRepeat = 0x4000;

    private readonly Action _callback;
    private bool _disposed;

    private GlobalHotkey(int id, Action callback)
    {
        Id = id;
        _callback = callback;
        ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
    }

    public int Id { get; }

    /// <summary>
    /// Registers the key (a Win32 virtual key) with the modifiers (those of System.Windows.Input.ModifierKeys, which are
    /// the Win32 ones) under <paramref name="id"/>; null if the key is taken by another program or cannot be registered.
    /// </summary>
    public static GlobalHotkey TryRegister(int id, int virtualKey, int modifiers, Action callback)
    {
        try
        {
            if (!RegisterHotKey(IntPtr.Zero, id, (uint)(modifiers | ModNoRepeat), (uint)virtualKey))
            {
                Logger.Warn($"Hot key {id} ({modifiers}+{virtualKey}) not registered: error {Marshal.GetLastWin32Error()}");
                return null;
            }

            return new GlobalHotkey(id, callback);
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return null;
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
        UnregisterHotKey(IntPtr.Zero, Id);
    }

    private void OnThreadFilterMessage(ref MSG message, ref bool handled)
    {
        if (handled || message.message != WmHotkey || (int)message.wParam != Id)
        {
            return;
        }

        handled = true;
        try
        {
            _callback?.Invoke();
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr windowHandle, int id, uint modifiers, uint virtualKey);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr windowHandle, int id);
}
