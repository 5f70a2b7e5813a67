// Plain stand-in for SolvaRia.DoorCam's URL helpers: which kind of camera source a URL names.
using System;

namespace SolvaRia.DoorCam.utils;

public static class UriExtensions
{
    public static bool IsRtspUri(this string url) => url.StartsWith("rtsp://", StringComparison.OrdinalIgnoreCase);

    public static bool IsMjpegUri(this string url) =>
        url.Contains("mjpg", StringComparison.OrdinalIgnoreCase) || url.Contains("mjpeg", StringComparison.OrdinalIgnoreCase);
}
