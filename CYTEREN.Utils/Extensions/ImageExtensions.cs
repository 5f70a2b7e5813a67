// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NLog;
using SolvaRia.Utils.Utils;

namespace CYTEREN.Utils.Extensions;

public static class ImageExtensions
{
    private static readonly Logger Logger = NLogConfigurator.GetLogger4CurrentClass();

    /// <summary>The image of the file (loaded at once, the file is not kept open); null if it is missing or no image.</summary>
    public static ImageSource ToImageSource(this string filePath)
    {
        // A missing file gives null without logging; only read or decode failures are logged.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return null;
        }

        try
        {
            // Reading the bytes first means the image never holds the file open, so it can be
            // replaced or deleted while shown.
            return ToImageSource(File.ReadAllBytes(filePath));
        }
        catch (Exception exception)
        {
            Logger.Error(exception, filePath);
            return null;
        }
    }

    /// <summary>The image of the bytes (a BitmapImage, frozen); null if there are none or they are no image.</summary>
    public static ImageSource ToImageSource(this byte[] data)
    {
        if (data == null || data.Length == 0)
        {
            return null;
        }

        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole stream inside EndInit, so decode errors surface in this try
            // and the stream is no longer needed afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(data);
            image.EndInit();
            // Freezing lets the image be used on threads other than the one that loaded it.
            image.Freeze();
            return image;
        }
        catch (Exception exception)
        {
            Logger.Error(exception);
            return null;
        }
    }
}
