/*
 * Keeps decoded avatar images in memory keyed by hash and mirrors them as PNG files in a folder
 * under the temp path. The constructor creates the folder and preloads each PNG there that
 * decodes, using its file name as the hash. AddAsync decodes new bytes, writes the file, then
 * caches the result, while TryGet reads only the in-memory dictionary.
 */
using NLog;
using SolvaRia.Utils.Utils;
using CYTEREN.UI.Services.Avatars.Models;
using CYTEREN.Utils;
using CYTEREN.Utils.Extensions;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace CYTEREN.UI.Services.Avatars;

public class AvatarService : IAvatarService
{
    private static readonly string LocalAvatarPath =
        Path.Combine(Path.GetTempPath(), "CYTEREN GmbH", "AvatarCache");

    private readonly Logger _logger = NLogConfigurator.GetLogger4CurrentClass();
    private readonly ConcurrentDictionary<string, Avatar> _avatars = new();

    public AvatarService()
    {
        // If the folder cannot be created, the cache stays empty; later saves still target the
        // same path and log their own failures.
        if (!CommonUtils.TryCreateDirectoryIfNotExists(LocalAvatarPath))
        {
            _logger.Error($"Directory {LocalAvatarPath} cannot be created.");
            return;
        }

        foreach (var imagePath in Directory.EnumerateFiles(LocalAvatarPath, "*.png"))
        {
            var hash = Path.GetFileNameWithoutExtension(imagePath);
            var image = imagePath.ToImageSource();

            if (image is not null)
            {
                _avatars.TryAdd(hash, new Avatar(imagePath, image));
            }
        }
    }

    public async Task<Avatar?> AddAsync(string avatarHash, byte[] avatarData)
    {
        var avatarImage = avatarData.ToImageSource();
        if (avatarImage is null)
        {
            return null;
        }

        var avatarPath = await SaveAvatarImageAsync(avatarHash, (BitmapImage)avatarImage);
        if (string.IsNullOrEmpty(avatarPath))
        {
            return null;
        }

        var avatar = new Avatar(avatarPath, avatarImage);

        // If the hash is already cached, the file has just been rewritten, but the old entry is
        // kept and null is returned.
        return _avatars.TryAdd(avatarHash, avatar) ? avatar : null;
    }

    public bool TryGet(string avatarHash, out Avatar? avatar)
    {
        avatar = null;

        // A null or empty hash returns false without touching the dictionary.
        return (!string.IsNullOrEmpty(avatarHash)) && _avatars.TryGetValue(avatarHash, out avatar);
    }

    private async Task<string?> SaveAvatarImageAsync(string avatarHash, BitmapImage avatarImage)
    {
        try
        {
            var avatarPath = Path.Combine(LocalAvatarPath, $"{avatarHash}.png");
            // FileMode.Create overwrites any existing file for the same hash.
            var stream = new FileStream(avatarPath, FileMode.Create);

            await using (stream)
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(avatarImage));
                encoder.Save(stream);
                return avatarPath;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Avatar image of hash {avatarHash} cannot be saved.");
        }

        return null;
    }
}
