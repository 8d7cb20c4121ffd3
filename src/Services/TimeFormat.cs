/*
 * Formats an hour and minute as 24-hour "HH:mm", or as 12-hour time with a meridiem marker. The
 * process-wide Use24Hour switch decides the style unless a mode is passed in.
 */
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Display format for clock times: 12-hour unless <see cref="Use24Hour"/> is set.
/// </summary>
public static class TimeFormat
{
    /// <summary>
    /// This is shared mutable state read by the two-argument Clock and by DayAndClock, so changing
    /// it affects every later call.
    /// </summary>
    public static bool Use24Hour { get; set; }

    public static string Clock(int hour, int minute) => Clock(hour, minute, Use24Hour);

    public static string Clock(int hour, int minute, bool use24)
    {
        // Normalizes out-of-range values so a bad decode still formats as a valid time.
        hour = ((hour % 24) + 24) % 24;
        minute = System.Math.Clamp(minute, 0, 59);
        if (use24)
        {
            return $"{hour:00}:{minute:00}";
        }
        string meridiem = hour < 12 ? "ص" : "م";
        // Hour 0 shows as 12 with the before-noon marker, and 13 shows as 1 with the other marker.
        int h12 = hour % 12;
        if (h12 == 0)
        {
            h12 = 12;
        }
        return $"{h12}:{minute:00} {meridiem}";
    }

    /// <summary>Day name plus clock, used wherever a lone time would cross midnight.</summary>
    public static string DayAndClock(System.DateTime value)
        => ArabicText.DayName(value.DayOfWeek) + " " + Clock(value.Hour, value.Minute);
}
