/*
 * An Image whose Source follows the ImageUri dependency property, so a bound Uri becomes a shown
 * bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace CYTEREN.UI.Views.Widgets.Chat.Dialogs;

/// <summary>
/// An image shown from a file uri.
/// </summary>
public class UriImage : Image
{
    public static readonly DependencyProperty ImageUriProperty = DependencyProperty.Register(
        nameof(ImageUri), typeof(Uri), typeof(UriImage), new PropertyMetadata(null, OnImageUriChanged));

    public Uri? ImageUri
    {
        get => (Uri?)GetValue(ImageUriProperty);
        set => SetValue(ImageUriProperty, value);
    }

    private static void OnImageUriChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
        var image = (UriImage)dependencyObject;
        // A null value clears the picture instead of keeping the previous one; any Uri builds a
        // new BitmapImage.
        image.Source = e.NewValue is Uri uri ? new BitmapImage(uri) : null;
    }
}
