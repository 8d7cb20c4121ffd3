/*
 * Converts between a clock's saved position, kept as its centre's fraction of the window's width
 * and height, and the top-left pixel corner used to place it. Place maps fractions to a corner and
 * then pushes that corner inside the window margin. Normalize turns a corner back into fractions,
 * so a stored position still fits after the window is resized. Every method is pure and none of
 * them shares state.
 */
namespace SolteBex.Services;

/// <summary>
/// Pure math for where a clock sits inside its own window.
/// </summary>
public static class ClockLayout
{
    /// <summary>Minimum gap between a clock and the edge of its window, in device-independent pixels.</summary>
    public const double Margin = 6;

    /// <summary>Where the analog clock starts when nothing has been saved yet (centre ≈ 73 %, 50 %).</summary>
    public const double DefaultAnalogX = 0.73;

    /// <summary>The digital clock's default centre as a fraction of its window (≈ 27 %, 50 %).</summary>
    public const double DefaultDigitalX = 0.27;

    public const double DefaultAnalogY = 0.5;

    public const double DefaultDigitalY = 0.5;

    /// <summary>Clamps a value; when the range is empty the minimum wins.</summary>
    public static double Clamp(double value, double min, double max) => max < min ? min : Math.Clamp(value, min, max);

    /// <summary>
    /// A NaN becomes the centre value 0.5 so it cannot spread into the layout maths, and every
    /// other value is clamped to 0..1, with infinities landing on the ends.
    /// </summary>
    public static double ClampFraction(double value) => double.IsNaN(value) ? 0.5 : Math.Clamp(value, 0, 1);

    /// <summary>
    /// Top-left corner for an item of the given size, centred on the (fractionX, fractionY)
    /// point of an area, then pulled back inside so the item never leaves the area.
    /// </summary>
    public static (double Left, double Top) Place(
        double fractionX,
        double fractionY,
        double areaWidth,
        double areaHeight,
        double itemWidth,
        double itemHeight,
        double margin = Margin)
    {
        // For example, fraction 0.73 in a 400-wide window with a 100-wide clock gives centre 292
        // and left 242. ClampTopLeft keeps that left because the right limit is 400 - 100 - 6 =
        // 294.
        var centerX = ClampFraction(fractionX) * areaWidth;
        var centerY = ClampFraction(fractionY) * areaHeight;

        return ClampTopLeft(centerX - itemWidth / 2, centerY - itemHeight / 2,
            areaWidth, areaHeight, itemWidth, itemHeight, margin);
    }

    public static (double Left, double Top) ClampTopLeft(
        double left,
        double top,
        double areaWidth,
        double areaHeight,
        double itemWidth,
        double itemHeight,
        double margin = Margin)
    {
        // When the item plus both margins is larger than the area, maxLeft or maxTop falls below
        // the margin. Clamp then returns the margin, which pins the item to the top or left edge
        // instead of letting it go negative.
        var maxLeft = areaWidth - itemWidth - margin;
        var maxTop = areaHeight - itemHeight - margin;

        return (Clamp(left, margin, maxLeft), Clamp(top, margin, maxTop));
    }

    /// <summary>
    /// The inverse of <see cref="Place"/>: given where an item's top-left corner is, say where
    /// its centre is as a fraction of the area.
    /// </summary>
    public static (double FractionX, double FractionY) Normalize(
        double left,
        double top,
        double areaWidth,
        double areaHeight,
        double itemWidth,
        double itemHeight)
    {
        // A zero or negative area would divide by zero below, so the centre is reported instead.
        if (areaWidth <= 0 || areaHeight <= 0)
            return (0.5, 0.5);

        // This uses the item's centre, as Place does, so feeding a Place result back in returns
        // the same fractions unless clamping had moved the item.
        var x = ClampFraction((left + itemWidth / 2) / areaWidth);
        var y = ClampFraction((top + itemHeight / 2) / areaHeight);
        return (x, y);
    }
}
