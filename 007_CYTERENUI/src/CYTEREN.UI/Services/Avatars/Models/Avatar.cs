/*
 * Pairs a cached avatar's file path with its decoded image, which may be null.
 */
using System.Windows.Media;

namespace CYTEREN.UI.Services.Avatars.Models;

public record Avatar(string Path, ImageSource? Image);
