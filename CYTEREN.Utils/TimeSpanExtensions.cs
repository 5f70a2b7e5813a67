// Part of CYTEREN.Utils, the product's own utility library (missing from the first commit, written from its callers).
using System;

namespace CYTEREN.Utils;

public static class TimeSpanExtensions
{
    /// <summary>"mm:ss", or "h:mm:ss" from one hour on.</summary>
    public static string TimespanToString(this TimeSpan timeSpan)
    {
        return timeSpan.TotalHours >= 1 ? $"{(int)timeSpan.TotalHours}:{timeSpan:mm\\:ss}" : timeSpan.ToString(@"mm\:ss");
    }
}
