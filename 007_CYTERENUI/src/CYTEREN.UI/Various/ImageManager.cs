/*
 * Turns image names into resource URIs under Resources\Images\<folder> and renders SVG resources
 * into frozen DrawingImages. GetImageSource calls GetImageUri, which searches every category in
 * ImageCategory.All when none is given and asks ResourceCache whether each candidate path exists.
 * Found URIs and rendered images go into two static dictionaries keyed by hash codes, and each
 * dictionary has its own lock. Images from the Local folder are checked on disk rather than among
 * the embedded resources.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CYTEREN.UI.Various;

/// <summary>
/// Helper class for image handling
/// </summary>
public static class ImageManager
{
    private static readonly Logger Logger = SolvaRia.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass();
    /// <summary>
    /// Keys are hash codes of anonymous objects, so two different name pairs with equal hashes
    /// share one entry.
    /// </summary>
    private static readonly Dictionary<int, Uri> CachedImageUris = new();
    private static readonly Dictionary<int, ImageSource> CachedImages = new();
    private static readonly object LockUriImageCache = new();
    private static readonly object LockImageCache = new();

    /// <summary>
    /// Returns null for an empty name or when no category holds the image. Only hits are cached, so
    /// a missing image is searched again on every call.
    /// </summary>
    public static Uri? GetImageUri(string imageName, ImageCategory? category = null)
    {
        if (string.IsNullOrEmpty(imageName))
        {
            return null;
        }

        Logger.Trace($"Get image from category {category}, image {imageName}");

        // Always search image category
        // -> images files have no specific extension -> svg / png ect.
        category ??= SearchImageCategory(imageName);

        // This should normally not occur
        if (category is null)
        {
            Logger.Warn($"Category for image {imageName} not found");
            return null;
        }

        // The hash of an anonymous object is built from its members' values, so the same folder
        // and name always give the same key.
        var category_image = new { category = category.Folder, image = imageName };

        var cacheKey = category_image.GetHashCode();
        lock (LockUriImageCache)
        {
            if (CachedImageUris.TryGetValue(cacheKey, out var cachedImage))
            {
                Logger.Trace($"Found cached image uri {cachedImage}");
                return cachedImage;
            }
        }

        // The search runs outside the lock, so two threads may both search; TryAdd keeps whichever
        // URI was added first.
        var imageUri = SearchImage(category.Folder, imageName);
        if (imageUri is not null)
        {
            Logger.Trace($"Add image uri {imageUri} to cache");
            lock (LockUriImageCache)
            {
                CachedImageUris.TryAdd(cacheKey, imageUri);
            }

        }
        return imageUri;
    }

    public static Uri? GetLocalImageUri(string imageName)
    {
        Logger.Trace($"Get local image {imageName}");

        // The key holds the category record rather than its folder string, so it uses a different
        // anonymous type than the keys in GetImageUri.
        var category_image = new { category = ImageCategory.Local, image = imageName };

        var cacheKey = category_image.GetHashCode();
        lock (LockUriImageCache)
        {
            if (CachedImageUris.TryGetValue(cacheKey, out var cachedImage))
            {
                Logger.Trace($"Found cached image uri {cachedImage}");
                return cachedImage;
            }
        }

        // Looks on disk under the base directory and returns an absolute file URI rather than a
        // relative resource URI.
        var imageUri = SearchLocalImage(imageName);
        if (imageUri is not null)
        {
            Logger.Trace($"Add image uri {imageUri} to cache");
            lock (LockUriImageCache)
            {
                CachedImageUris.TryAdd(cacheKey, imageUri);
            }

        }
        return imageUri;
    }

    public static ImageSource GetImageSource(string imageName, ImageCategory? category = null, ResourceKey? overrideColorKey = null)
    {
        // Each colour override gets its own rendered image, because the colour key is part of the
        // cache key.
        var cacheKey = new { imageName, resourceKey = overrideColorKey }.GetHashCode();
        lock (LockImageCache)
        {
            if (CachedImages.TryGetValue(cacheKey, out var cachedImage))
            {
                Logger.Trace($"Found cached image {imageName}");
                return cachedImage;
            }
        }
 
        try
        {
            SVGImage.SVG.SVGRender svgConverter;
            // The override colour is used only when the key resolves to a Color resource;
            // otherwise the SVG renders with its own colours, but it is still cached under the
            // override key.
            if (overrideColorKey is not null && Application.Current.TryFindResource(overrideColorKey) is Color overrideColor)
            {
                svgConverter = new SVGImage.SVG.SVGRender { OverrideColor = overrideColor };
            }
            else
            {
                svgConverter = new SVGImage.SVG.SVGRender();
            }
            // A null URI or unreadable stream throws inside the try block; the error is logged and
            // an empty image is returned.
            var uri = GetImageUri(imageName, category);
            var resourceStreamInfo = Application.GetResourceStream(uri);
            using var svgStreamReader = resourceStreamInfo?.Stream;

            var resultImage = new DrawingImage(svgConverter.LoadDrawing(svgStreamReader));
            // Freezing makes the drawing immutable, so one cached instance can be shared by every
            // caller and thread.
            resultImage.Freeze();

            lock (LockImageCache)
            {
                Logger.Trace($"Add image {uri} to cache");
                CachedImages.TryAdd(cacheKey, resultImage);
            }
            return resultImage;
        }
        catch (System.Exception x)
        {
            Logger.Error(x);
        }
        // Failures are not cached, so the next call for the same name tries the render again.
        return GetEmptyImageSource();
    }

    public static ImageSource GetAvatarImageSource(bool isLight = false)
    {
        var image = isLight ? "avatar_light.svg" : "avatar_dark.svg";
        return GetImageSource(image, ImageCategory.Common);
    }

    /// <summary>
    /// Uri of an icon (Resources\Icons) or else of an image of any category; relative as WPF resolves it, or absolute (pack uri).
    /// </summary>
    public static Uri? GetIconUri(string iconName, bool relative = true)
    {
        // The Icons folder is checked first; otherwise the name falls back to a search across
        // every image category.
        var iconPath = $"Resources\\Icons\\{iconName}";
        var uri = ResourceCache.Exists(iconPath) && Uri.TryCreate(iconPath, UriKind.Relative, out var iconUri)
            ? iconUri
            : GetImageUri(iconName);

        return relative || uri is null ? uri : new Uri(new Uri("pack://application:,,,/"), uri.OriginalString.Replace('\\', '/'));
    }

    public static string GetIconPath(string iconName)
    {
        // Only builds a path under the base directory; it does not check that the file exists.
        return CYTEREN.Utils.CommonUtils.GetBaseDirectoryWithArgument("Resources\\Icons\\" + iconName);
    }

    public static ImageSource GetEmptyImageSource()
    {
        var emptyImageSource = new DrawingImage();
        emptyImageSource.Freeze();
        return emptyImageSource;
    }

    private static ImageCategory? SearchImageCategory(string imageName)
    {
        // Returns the first category in All whose folder holds the name; each probe is a set
        // lookup in ResourceCache.
        return ImageCategory.All.FirstOrDefault(category => SearchImage(category.Folder, imageName) is not null);
    }

    private static Uri? SearchImage(string categoryName, string imageName)
    {
        // The path is built with backslashes; ResourceCache.Exists normalizes it to the stored key
        // form.
        var relativePath = $"Resources\\Images\\{categoryName}\\{imageName}";
        Logger.Trace($"Search image for path {relativePath}");
        if (ResourceCache.Exists(relativePath) && Uri.TryCreate(relativePath, UriKind.Relative, out var uri))
        {
            return uri;
        }
        return null;
    }

    private static Uri? SearchLocalImage(string imageName)
    {
        var absolutePath = CYTEREN.Utils.CommonUtils.GetBaseDirectoryWithArgument($"Resources\\Images\\Local\\{imageName}");
        Logger.Trace($"Search for local image for path {absolutePath}");
        if (Uri.TryCreate(absolutePath, UriKind.Absolute, out var uri) && File.Exists(uri.LocalPath))
        {
            return uri;
        }
        return null;
    }
}
