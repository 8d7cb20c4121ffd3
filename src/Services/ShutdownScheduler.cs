/*
 * Computes fire times for a ShutdownSchedule from a given now, and returns null whenever no later
 * time exists. NextOccurrence gives the first fire for every trigger; NextAfterFire gives the
 * following one after an alarm has gone off. OnDate and Once schedules have no following fire.
 * Hours and minutes are clamped before use, and times are built with the Kind of the now passed
 * in.
 */
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Works out when a shutdown schedule should fire.
///
/// Pure date arithmetic, kept separate from the timer so it can be reasoned
/// about on its own. Every result is in local time: schedules are entered as
/// wall-clock times and must not shift when daylight saving changes.
/// </summary>
public static class ShutdownScheduler
{
    /// <summary>
    /// First fire time of a schedule at or after <paramref name="now"/>, or null when
    /// it can never fire again (a one-time alarm in the past, a specific date that has
    /// passed, or no ticked weekday). Every alarm mode goes through this.
    /// </summary>
    public static DateTime? NextOccurrence(ShutdownSchedule schedule, DateTime now)
    {
        // Count-down mode: a fixed moment N hours/minutes from `now`, no repeat.
        if (schedule.Trigger == ShutdownTrigger.Duration)
        {
            var target = DurationTarget(now, schedule.DurationHours, schedule.DurationMinutes);
            // The target must be strictly later than now, so a count-down of zero hours and zero
            // minutes returns null.
            return target > now ? target : null;
        }

        // A specific date is a one-time alarm for that day at the chosen time; if that
        // moment has already passed, it can never fire again.
        if (schedule.Trigger == ShutdownTrigger.OnDate)
        {
            if (schedule.Date is not { } picked) return null;
            var hh = Math.Clamp(schedule.Hour, 0, 23);
            var mm = Math.Clamp(schedule.Minute, 0, 59);
            // Only the year, month and day of the picked date are used; the time of day comes from
            // the schedule.
            var onTime = new DateTime(picked.Year, picked.Month, picked.Day, hh, mm, 0, now.Kind);
            return onTime > now ? onTime : null;
        }

        var hour = Math.Clamp(schedule.Hour, 0, 23);
        var minute = Math.Clamp(schedule.Minute, 0, 59);
        // This is today's date at the schedule's clamped time; for example, Hour 25 and Minute -5
        // become 23:00.
        var candidate = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0, now.Kind);

        switch (schedule.Repeat)
        {
            case ShutdownRepeat.Once:
                return candidate > now ? candidate : null;

            case ShutdownRepeat.Daily:
                // Today's time if it has not happened yet, otherwise tomorrow's.
                return candidate > now ? candidate : candidate.AddDays(1);

            case ShutdownRepeat.SelectedDays:
                // Walk forward until a day that is both selected and still in the
                // future. At most eight steps, so this always terminates.
                for (var i = 0; i < 8; i++)
                {
                    // Starting at i = 0 lets today count if its time is still ahead, and i = 7
                    // reaches the same weekday next week. For example, with only Monday selected,
                    // now Monday 23:00 and a time of 22:00, the result is next Monday at 22:00.
                    var day = candidate.AddDays(i);
                    if (schedule.IsDaySelected(day.DayOfWeek) && day > now)
                        return day;
                }
                // Reached only when no weekday is selected.
                return null;

            default:
                return null;
        }
    }

    /// <summary>
    /// The fire time a count-down schedule should have: now move forward by the given hours
    /// and minutes. <paramref name="hours"/> is clamped at zero from below so a negative
    /// value cannot produce a past time; minutes are clamped to zero..59 so they cannot
    /// roll over into the hour part (use the hours field for that). Pure date arithmetic.
    /// </summary>
    public static DateTime DurationTarget(DateTime now, int hours, int minutes)
    {
        // For example, hours -3 and minutes 75 become 0 and 59, so the target is now plus 59
        // minutes.
        hours = Math.Max(0, hours);
        minutes = Math.Clamp(minutes, 0, 59);
        return now.AddHours(hours).AddMinutes(minutes);
    }

    /// <summary>After an alarm has fired, when does a repeating schedule fire next?</summary>
    public static DateTime? NextAfterFire(ShutdownSchedule schedule, DateTime firedAt)
    {
        // A specific-date alarm is one-shot by nature; it never repeats.
        if (schedule.Trigger == ShutdownTrigger.OnDate) return null;

        switch (schedule.Repeat)
        {
            case ShutdownRepeat.Once:
                return null;

            case ShutdownRepeat.Daily:
                // The result keeps the time of day of firedAt, not the schedule's Hour and Minute.
                return firedAt.AddDays(1);

            case ShutdownRepeat.SelectedDays:
                // The fire being scheduled is always on the following day or later
                // than the one already passed, so the first selected weekday found
                // walking forward is the right one.
                for (var i = 1; i <= 7; i++)
                {
                    // Starting at 1 skips the day that just fired, and seven steps cover every
                    // weekday, so null comes only when none is selected. The result keeps
                    // firedAt's time of day.
                    var day = firedAt.AddDays(i);
                    if (schedule.IsDaySelected(day.DayOfWeek)) return day;
                }
                return null;

            default:
                return null;
        }
    }
}
