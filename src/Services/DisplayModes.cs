/*
 * Describes a display mode as an immutable value with equality over all four fields, and filters
 * raw mode lists down to one entry per resolution for choosing from. Normalize drops modes that
 * fail IsUsable, keeps the fastest refresh rate seen for each width and height pair, and sorts
 * what remains. Find then looks a resolution up in such a list, and CanApply says whether it is
 * there. FullLabel leaves out the refresh part when Frequency is zero or below.
 */
namespace SolteBex.Services;

/// <summary>One way the screen can be driven: dimensions, colour depth and refresh rate.</summary>
public readonly record struct DisplayMode(int Width, int Height, int BitsPerPixel, int Frequency)
{
    /// <summary>The dimensions alone.</summary>
    public string SizeLabel => $"{Width} × {Height}";

    /// <summary>Dimensions plus the refresh rate.</summary>
    public string FullLabel => Frequency > 0 ? $"{SizeLabel} — {Frequency} هرتز" : SizeLabel;
}

/// <summary>
/// Display-mode rules that need no Win32 call.
/// </summary>
public static class DisplayModes
{
    public const int MinWidth = 640;
    public const int MinHeight = 480;

    public const int MaxSide = 16384;

    /// <summary>
    /// Cleans a raw list of display modes: drops unusable modes and keeps, for each resolution,
    /// only the highest refresh rate. Ordered by area, largest first, with the wider mode first on ties.
    /// </summary>
    public static List<DisplayMode> Normalize(IEnumerable<DisplayMode> raw)
    {
        // The key is only width and height, so modes that differ only in colour depth collapse
        // into one entry.
        var byResolution = new Dictionary<(int Width, int Height), DisplayMode>();

        foreach (var mode in raw ?? Enumerable.Empty<DisplayMode>())
        {
            if (!IsUsable(mode))
                continue;

            var key = (mode.Width, mode.Height);
            // On equal frequency the mode seen first stays, because only a strictly higher rate
            // replaces it.
            if (!byResolution.TryGetValue(key, out var kept) || mode.Frequency > kept.Frequency)
                byResolution[key] = mode;
        }

        return byResolution.Values
            .OrderByDescending(m => (long)m.Width * m.Height)
            .ThenByDescending(m => m.Width)
            .ToList();
    }

    /// <summary>
    /// A depth of 0 passes, as do depths of 24 and above, while 8- and 16-bit modes are dropped.
    /// </summary>
    public static bool IsUsable(DisplayMode mode) =>
        mode.Width >= MinWidth &&
        mode.Height >= MinHeight &&
        mode.Width <= MaxSide &&
        mode.Height <= MaxSide &&
        (mode.BitsPerPixel == 0 || mode.BitsPerPixel >= 24);

    /// <summary>
    /// Returns the first matching mode in enumeration order, and null when nothing matches or the
    /// list is null.
    /// </summary>
    public static DisplayMode? Find(IEnumerable<DisplayMode> modes, int width, int height)
    {
        foreach (var mode in modes ?? Enumerable.Empty<DisplayMode>())
        {
            if (mode.Width == width && mode.Height == height)
                return mode;
        }

        return null;
    }

    /// <summary>True when the resolution is one of <paramref name="modes"/>; depth and rate are not compared.</summary>
    public static bool CanApply(IEnumerable<DisplayMode> modes, int width, int height) =>
        Find(modes, width, height) is not null;
}
