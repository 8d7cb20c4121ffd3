/*
 * Turns an alarm's settings into its next ring time and judges whether that time is due or missed,
 * without state or a clock of its own: every method takes now as a parameter. The alarm-level
 * NextOccurrence routes to one of three calculations: by fixed date, by minute interval, or by
 * hour and minute with a repeat. IsDue and IsMissed split an elapsed time at the Grace boundary.
 */
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// حساب موعد التنبيه التالي. الدالة الأساسية «بحتة» لا تعرف ساعة الحائط:
/// تأخذ «الآن» كمعامل، فتُختبر باللحظات الحرجة بدل انتظار الوقت الحقيقي.
/// </summary>
public static class AlarmScheduler
{
    /// <summary>
    /// مهلة السماح لإطلاق التنبيه بعد اللحظة المحددة. من يضبط تنبيهًا لدقيقة 14:14
    /// ثم يصل الفحص عند 14:16 يريده أن يرنّ.
    /// لكن رنينًا بعد فوات الأوان بساعة يُعدّ رنينًا خاطئًا.
    /// </summary>
    public static readonly TimeSpan Grace = TimeSpan.FromMinutes(2);

    /// <summary>
    /// أول موعد بعد <paramref name="now"/> للتنبيه. التنبيه القديم (تاريخه في الماضي)
    /// لا يرجع أبدًا: لا يُعيد جدولة نفسه لسنة ثانية.
    /// </summary>
    public static DateTime? NextOccurrence(AlarmItem alarm, DateTime now)
    {
        // A set date wins over any Repeat value, so a dated alarm never repeats.
        if (alarm.Date is { } date)
        {
            return NextOccurrence(alarm.Hour, alarm.Minute, date, now);
        }

        if (alarm.Repeat == AlarmRepeat.Interval)
        {
            return NextInterval(alarm.IntervalMinutes, alarm.StartAt, alarm.LastFiredDate, now);
        }

        return NextOccurrence(alarm.Hour, alarm.Minute, alarm.Repeat, alarm.EveryNDays, alarm.LastFiredDate, now);
    }

    /// <summary>
    /// تنبيه متكرر كل عدد دقائق. يثبت على شبكة مرساة واحدة: بعد تأخر طويل
    /// لا ينقلب الموعد ليتبع «الآن + المدة» فينزلق شيئًا فشيئًا.
    /// من لم يضبط موعد البداية: يبدأ من اللحظة, فيرن فورًا ثم كل فترة.
    /// </summary>
    public static DateTime? NextInterval(int intervalMinutes, DateTime? startAt, DateTime? lastFiredDate, DateTime now)
    {
        // Intervals of zero or negative minutes become one minute.
        var step = TimeSpan.FromMinutes(Math.Max(1, intervalMinutes));
        var anchor = startAt ?? now;
        if (anchor > now)
        {
            return anchor;
        }

        // An interval alarm that has never fired, and whose anchor is at most a week old, is due
        // right now, so it rings at once.
        if (lastFiredDate is null && now - anchor <= TimeSpan.FromDays(7))
        {
            return now;
        }

        // Jumps straight to the first grid point after now. E.g. every 30 minutes from 08:00 with
        // now at 09:10: floor(70/30)+1 = 3 steps, giving 09:30; the loop only corrects rounding.
        var steps = Math.Floor((now - anchor).TotalMinutes / step.TotalMinutes) + 1;
        var next = anchor.AddMinutes(steps * step.TotalMinutes);
        while (next <= now)
        {
            next = next.Add(step);
        }

        return next;
    }

    public static DateTime? NextOccurrence(int hour, int minute, DateTime date, DateTime now)
    {
        hour = Math.Clamp(hour, 0, 23);
        minute = Math.Clamp(minute, 0, 59);
        // Built with now's Kind so the comparison compares like times; a date already passed
        // returns null and leaves the alarm unscheduled.
        var target = new DateTime(date.Year, date.Month, date.Day, hour, minute, 0, now.Kind);
        return target > now ? target : null;
    }

    public static DateTime? NextOccurrence(
        int hour,
        int minute,
        AlarmRepeat repeat,
        int everyNDays,
        DateTime? lastFiredDate,
        DateTime now)
    {
        hour = Math.Clamp(hour, 0, 23);
        minute = Math.Clamp(minute, 0, 59);
        var today = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0, now.Kind);

        if (repeat is AlarmRepeat.Once or AlarmRepeat.Daily)
        {
            // A time equal to now counts as passed: at 07:00 sharp, or at 08:00, a 07:00 alarm
            // goes to tomorrow at 07:00.
            return today > now ? today : today.AddDays(1);
        }

        // كل N أيام: يرتبط بآخر مرة أُطلق فيها, لا بوقت الضبط. من لم يُطلق بعد
        // يأخذ أقرب موعد.
        var interval = Math.Max(1, everyNDays);
        if (lastFiredDate is not { } last)
        {
            return today > now ? today : today.AddDays(1);
        }

        // Counts from the day of the last firing. E.g. last fired on the 10th with a 3-day
        // interval gives the 13th at the alarm's time, then steps 3 days at a time past now; the
        // guard stops after 10,000 steps.
        var candidate = last.Date.AddDays(interval).AddHours(hour).AddMinutes(minute);
        var guard = 0;
        while (candidate <= now && guard++ < 10_000)
        {
            candidate = candidate.AddDays(interval);
        }

        return candidate;
    }

    /// <summary>هل حان موعد التنبيه (ضمن مهلة السماح)؟</summary>
    public static bool IsDue(AlarmItem alarm, DateTime now)
    {
        if (!alarm.Enabled || alarm.NextFireAt is not { } at)
        {
            return false;
        }

        // Due from the exact minute until two minutes after it: an alarm at 14:14 is due from
        // 14:14:00 to 14:16:00 inclusive.
        return now >= at && now - at <= Grace;
    }

    /// <summary>فات موعده بأكثر من مهلة السماح: يُعرض كـ «فاته» ولا يرن.</summary>
    public static bool IsMissed(AlarmItem alarm, DateTime now)
    {
        return alarm.NextFireAt is { } at && now > at && now - at > Grace;
    }

    /// <summary>إغفاء: عودة بعد المدة المحددة، ولا تقل عن دقيقة.</summary>
    public static DateTime SnoozeUntil(AlarmItem alarm, DateTime now)
    {
        // A snooze of zero or fewer minutes is stretched to one.
        return now.AddMinutes(Math.Max(1, alarm.SnoozeMinutes));
    }
}
