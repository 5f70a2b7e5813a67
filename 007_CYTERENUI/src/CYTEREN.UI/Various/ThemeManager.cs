/*
 * Holds one slot in the application's merged resource dictionaries for theme resources. The static
 * constructor adds an empty dictionary and remembers its index; setting CurrentTheme replaces the
 * dictionary at that index with one loaded from /Resources/<theme>/Theme.xaml. Without a running
 * Application, no slot is added and setting the theme changes no resources.
 */
using System;
using CYTEREN.UI.Models;
using System.Windows;
using System.Windows.Controls;

namespace CYTEREN.UI.Various;

/// <summary>
/// Helper class to handle the currently set theme and its resources.
/// </summary>
public static class ThemeManager
{
    private static readonly int ThemeIndex;

    private static readonly ResourceDictionary DefaultThemeDictionaryContainer;

    public static Theme? CurrentTheme
    {
        get => _currentTheme;
        set
        {
            // A null value or the current theme is ignored, so no dictionary is reloaded.
            if (!value.HasValue || _currentTheme == value)
            {
                return;
            }
            _currentTheme = value;
            // The folder comes from the theme value's string form.
            ThemeDictionaryContainer = new ResourceDictionary
            {
                Source = new Uri($"/Resources/{_currentTheme}/Theme.xaml", UriKind.Relative)
            };
        }
    }

    static ThemeManager()
    {
        DefaultThemeDictionaryContainer = new ResourceDictionary();

        if (Application.Current is null)
        {
            return;
        }

        Application.Current.Resources.MergedDictionaries.Add(DefaultThemeDictionaryContainer);
        ThemeIndex = Application.Current.Resources.MergedDictionaries.IndexOf(DefaultThemeDictionaryContainer);
    }

    private static ResourceDictionary ThemeDictionaryContainer
    {
        set
        {
            if (Application.Current is not null)
            {
                // Replacing at the stored index, rather than adding, keeps exactly one theme
                // dictionary merged.
                Application.Current.Resources.MergedDictionaries[ThemeIndex] = value;
            }
        }
    }

    private static Theme? _currentTheme;
}
