/*
 * Converts the time left before a schedule's target into at most one due warning threshold per
 * call, and into Arabic notification text. MinutesLeft rounds up, NextThreshold compares against
 * the last threshold recorded for the target, and Message picks a wording by count.
 */
using System;

namespace SolteBex.Services;

/// <summary>
/// Decides which of the fixed shutdown warnings (30 / 15 / 5 / 1 minutes) is due and wording.
/// </summary>
/// <remarks>
/// The state of one schedule is the LAST threshold already shown for ITS target time (<see
/// cref="NothingYet"/> = none). Remembering per schedule and per target keeps the warnings fixed
/// rather than repeating on every tick: the 30-minute warning fires once, the 15 once, the 5
/// once, then the 1 — and a later target time starts the cycle afresh.
/// </remarks>
public static class ShutdownWarnings
{
    /// <summary>
    /// Fixed countdown points for shutdown warnings, from the earliest standard warning down
    /// to the final one.
    /// </summary>
    public static readonly int[] Thresholds = [30, 15, 5, 1];

    /// <summary>
    /// Sentinel meaning no fixed warning has been shown yet for this target time.
    /// </summary>
    public const int NothingYet = 31; // above every threshold, so "last warned" below any of them

    /// <summary>Whole minutes left until the target (0 when already there or past).</summary>
    public static int MinutesLeft(DateTime now, DateTime target)
    {
        // Ceiling counts any part of a minute as a whole one. For example, 14 min 10 s left gives
        // 15, which is already inside the 15 threshold.
        var span = target - now;
        return span <= TimeSpan.Zero ? 0 : (int)Math.Ceiling(span.TotalMinutes);
    }

    /// <summary>
    /// The threshold to warn about now, or null. A threshold is due when the remaining time
    /// is at or inside it and it is below the last threshold already shown; the largest such
    /// threshold is returned.
    /// </summary>
    /// <param name="minutesLeft">Whole minutes remaining.</param>
    /// <param name="lastWarned">The last fixed threshold already shown, or <see cref="NothingYet"/>.</param>
    /// <returns>The largest due threshold, or <see langword="null"/> when none is due.</returns>
    public static int? NextThreshold(int minutesLeft, int lastWarned)
    {
        // Zero means the target has been reached, which is handled by firing rather than by a
        // warning.
        if (minutesLeft <= 0)
        {
            return null;
        }

        foreach (var threshold in Thresholds) // 30, 15, 5, 1 — first one crossed wins
        {
            // Example: with minutesLeft 12 and lastWarned 30, 30 is skipped because it is not
            // below 30, and 15 matches. With lastWarned 15, the result is null until minutesLeft
            // drops to 5.
            if (minutesLeft <= threshold && lastWarned > threshold)
            {
                return threshold;
            }
        }

        return null;
    }

    /// <summary>Arabic notification text for a warning.</summary>
    public static string Message(int minutesLeft, string actionPhrase) => minutesLeft switch
    {
        <= 1 => $"{actionPhrase} بعد دقيقة واحدة.",
        2 => $"{actionPhrase} بعد دقيقتين.",
        <= 10 => $"{actionPhrase} بعد {minutesLeft} دقائق.",
        _ => $"{actionPhrase} بعد {minutesLeft} دقيقة.",
    };
}
