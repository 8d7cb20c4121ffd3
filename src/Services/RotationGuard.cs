/*
 * Maps ScreenRotation values to and from DEVMODE orientation numbers and labels, works out the
 * screen size after a turn, and tracks a rotation waiting for the user to confirm it.
 * RotationGuard holds that state. Begin records the rotations before and after a change and starts
 * the wait from a given time. IsPending tells whether a wait is open; ShouldRevert and Remaining are
 * then asked with the current time, and Confirm or Clear ends the wait. Every timestamp is supplied
 * by the caller, so the class never reads the clock itself.
 */
namespace SolteBex.Services;

/// <summary>Helpers for <see cref="ScreenRotation"/> values.</summary>
public static class ScreenRotations
{
    /// <summary>The four positions a display can be rotated through.</summary>
    public static readonly ScreenRotation[] All =
    [
        ScreenRotation.Normal,
        ScreenRotation.Rotate90,
        ScreenRotation.Rotate180,
        ScreenRotation.Rotate270,
    ];

    /// <summary>The number the Win32 DEVMODE.dmDisplayOrientation field expects.</summary>
    public static int DmdoFlag(ScreenRotation rotation) => rotation switch
    {
        ScreenRotation.Rotate90 => 1,
        ScreenRotation.Rotate180 => 2,
        ScreenRotation.Rotate270 => 3,
        _ => 0,
    };

    /// <summary>
    /// Any number outside 1..3 maps to Normal, so DmdoFlag followed by FromDmdo returns the same
    /// value for each of the four rotations.
    /// </summary>
    public static ScreenRotation FromDmdo(int flag) => flag switch
    {
        1 => ScreenRotation.Rotate90,
        2 => ScreenRotation.Rotate180,
        3 => ScreenRotation.Rotate270,
        _ => ScreenRotation.Normal,
    };

    public static string Label(ScreenRotation rotation) => rotation switch
    {
        ScreenRotation.Rotate90 => "دوران ٩٠ درجة",
        ScreenRotation.Rotate180 => "دوران ١٨٠ درجة",
        ScreenRotation.Rotate270 => "دوران ٢٧٠ درجة",
        _ => "الوضع الطبيعي",
    };

    /// <summary>True when the change swaps width and height (90° and 270°).</summary>
    public static bool SwapsDimensions(ScreenRotation rotation) =>
        rotation is ScreenRotation.Rotate90 or ScreenRotation.Rotate270;

    /// <summary>
    /// Dimensions the screen will end up with if it is turned from <paramref name="from"/> to
    /// <paramref name="to"/>, given its current size.
    /// </summary>
    public static (int Width, int Height) TargetSize(
        int currentWidth,
        int currentHeight,
        ScreenRotation from,
        ScreenRotation to)
    {
        // This first undoes the current rotation to get the unrotated size, then applies the
        // target's swap. For example, 1080×1920 at Rotate90 gives a base of 1920×1080, which stays
        // 1920×1080 for Normal and becomes 1080×1920 for Rotate270.
        var width = SwapsDimensions(from) ? currentHeight : currentWidth;
        var height = SwapsDimensions(from) ? currentWidth : currentHeight;

        return SwapsDimensions(to) ? (height, width) : (width, height);
    }
}

/// <summary>
/// Keeps track of a pending rotation change and decides when it must be reverted.
/// </summary>
public sealed class RotationGuard
{
    /// <summary>
    /// Null means nothing is pending. Begin sets it, and Confirm and Clear reset it.
    /// </summary>
    private DateTime? _pendingSince;

    public RotationGuard(TimeSpan window) => Window = window;

    public TimeSpan Window { get; }

    /// <summary>Rotation that was active before the pending change.</summary>
    public ScreenRotation Previous { get; private set; }

    /// <summary>Rotation that was applied last.</summary>
    public ScreenRotation Applied { get; private set; }

    /// <summary>True between Begin and Confirm or Clear.</summary>
    public bool IsPending => _pendingSince is not null;

    /// <summary>Starts (or restarts) the confirmation window for <paramref name="applied"/>.</summary>
    public void Begin(ScreenRotation previous, ScreenRotation applied, DateTime now)
    {
        // Calling Begin again while a change is pending overwrites both rotations and restarts the
        // wait, so the earlier Previous is replaced.
        Previous = previous;
        Applied = applied;
        _pendingSince = now;
    }

    /// <summary>True once the window has elapsed without the user confirming.</summary>
    public bool ShouldRevert(DateTime now) =>
        _pendingSince is { } since && now - since >= Window;

    /// <summary>Time left before the change is auto-reverted (zero when nothing is pending).</summary>
    public TimeSpan Remaining(DateTime now)
    {
        if (_pendingSince is not { } since)
            return TimeSpan.Zero;

        // With a 15-second window, Begin at t and now at t+12 s leaves 3 s. At t+20 s the result
        // is negative and is floored to zero.
        var left = Window - (now - since);
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    /// <summary>The user confirmed the change: the new rotation becomes the one to remember.</summary>
    public void Confirm()
    {
        // Without this reset, ShouldRevert would keep returning true once the window had passed.
        _pendingSince = null;
        // Previous takes the confirmed rotation, so any later change reverts to it rather than to
        // the older one.
        Previous = Applied;
    }

    /// <summary>Stops tracking without reverting.</summary>
    public void Clear() => _pendingSince = null;
}
