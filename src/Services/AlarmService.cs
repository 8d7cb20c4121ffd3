/*
 * Keeps the live alarm list, saves it to a JSON file through the storage service after each
 * change, and drives ringing from a Tick meant to run every second. Tick refreshes every
 * countdown. Then, for each enabled alarm whose NextFireAt has arrived, it either raises
 * AlarmFired (within Grace) or logs the alarm as missed. In both cases it records the day and then
 * reschedules or disables the alarm. Snooze, StopRinging, Add, Update and Remove each adjust the
 * alarm they touch, save, and raise Changed.
 */
using System.Collections.ObjectModel;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// خدمة التنبيهات: قائمتها وحفظها وحساب مواعدها ورنينها. لا تعرف شيئًا عن الواجهة:
/// الرنين يجري عبر حدث <see cref="AlarmFired"/> وتتولاه النافذة.
/// </summary>
public class AlarmService
{
    public const string FileName = "alarms.json";

    public ObservableCollection<AlarmItem> Alarms { get; }

    /// <summary>حان الآن (ضمن مهلة السماح) موعد تنبيه فبدأ يرن.</summary>
    public event Action<AlarmItem>? AlarmFired;

    /// <summary>حدث تغيّر في قائمة التنبيهات (للحفظ).</summary>
    public event Action? Changed;

    public AlarmService(IEnumerable<AlarmItem> alarms)
    {
        Alarms = new ObservableCollection<AlarmItem>(alarms);
        foreach (var alarm in Alarms)
        {
            // Only alarms with no stored time get one here; a stored time that passed while the
            // app was closed is left for Tick to fire or skip as missed.
            EnsureNextFire(alarm, DateTime.Now);
        }
    }

    public static List<AlarmItem> Load()
    {
        return StorageService.Load<List<AlarmItem>>(FileName, () => new List<AlarmItem>());
    }

    public void Save()
    {
        StorageService.Save(FileName, new List<AlarmItem>(Alarms));
    }

    /// <summary>يحسب الموعد التالي لتنبيه إن لم يكن محسوبًا.</summary>
    public void EnsureNextFire(AlarmItem alarm, DateTime now)
    {
        if (alarm.Enabled && alarm.NextFireAt is null)
        {
            alarm.NextFireAt = AlarmScheduler.NextOccurrence(alarm, now);
        }
    }

    /// <summary>
    /// يُستدعى كل ثانية: يطلق المستحقّ ضمن مهلة السماح، ويتجاوز المفوّت.
    /// لا يبرمج مؤقتات بعيدة: كل ثانية أفضل من مؤقت واحد يموت مع السبات.
    /// </summary>
    public void Tick(DateTime now)
    {
        // Countdowns are updated for every alarm, disabled ones too, before any firing.
        foreach (var alarm in Alarms)
        {
            alarm.UpdateCountdown(now);
        }

        foreach (var alarm in Alarms)
        {
            if (!alarm.Enabled)
            {
                continue;
            }

            EnsureNextFire(alarm, now);
            // An alarm that is still ringing is not fired again.
            if (alarm.NextFireAt is not { } at || now < at || alarm.IsRinging)
            {
                continue;
            }

            // داخل المهلة: يرن. خارجها: فات موعده (نومٌ مثلًا) فلا يرن بعد ساعة من غيابه.
            if (now - at <= AlarmScheduler.Grace)
            {
                alarm.IsRinging = true;
                AlarmFired?.Invoke(alarm);
            }
            else
            {
                AppRuntime.Log($"alarm {alarm.TimeText} missed by {(now - at).TotalMinutes:F0} min, skipped");
            }

            // Set on both paths, so a missed slot counts as the last firing for every-N-days and
            // interval scheduling.
            alarm.LastFiredDate = at.Date;
            // Dated and once-only alarms are spent after one trigger, whether it rang or was
            // missed.
            if (alarm.IsDated || alarm.Repeat == AlarmRepeat.Once)
            {
                alarm.Enabled = false;
                alarm.NextFireAt = null;
            }
            else
            {
                // LastFiredDate is now set, so an interval alarm skips its ring-at-once case and
                // moves to the next grid point after now.
                alarm.NextFireAt = AlarmScheduler.NextOccurrence(alarm, now);
            }

            alarm.Refresh();
            // Saves once for each triggered alarm, inside the loop.
            Save();
            Changed?.Invoke();
        }
    }

    /// <summary>إغفاء: يعيد التنبيه بعد المدة المحددة.</summary>
    public void Snooze(AlarmItem alarm, DateTime now)
    {
        alarm.IsRinging = false;
        alarm.SnoozeUntil = AlarmScheduler.SnoozeUntil(alarm, now);
        // The snooze time replaces NextFireAt, so Tick fires the alarm again through the same due
        // check; a once or dated alarm that Tick switched off on firing is switched back on for it.
        alarm.NextFireAt = alarm.SnoozeUntil;
        alarm.Enabled = true;
        alarm.Refresh();
        Save();
        Changed?.Invoke();
    }

    /// <summary>إيقاف: يُنهي الإطلاق ويجدول التالي.</summary>
    public void StopRinging(AlarmItem alarm, DateTime now)
    {
        alarm.IsRinging = false;
        alarm.SnoozeUntil = null;
        // Only Once is disabled here; Tick already disabled dated alarms when they triggered.
        if (alarm.Repeat == AlarmRepeat.Once)
        {
            alarm.Enabled = false;
            alarm.NextFireAt = null;
        }
        else
        {
            alarm.NextFireAt = AlarmScheduler.NextOccurrence(alarm, now);
        }

        alarm.Refresh();
        Save();
        Changed?.Invoke();
    }

    public void Add(AlarmItem alarm, DateTime now)
    {
        alarm.NextFireAt = AlarmScheduler.NextOccurrence(alarm, now);
        Alarms.Add(alarm);
        Save();
        Changed?.Invoke();
    }

    public void Update(AlarmItem alarm, DateTime now)
    {
        // A disabled alarm keeps no next time, so Tick and NextAlarm ignore it; any pending snooze
        // is dropped.
        alarm.NextFireAt = alarm.Enabled ? AlarmScheduler.NextOccurrence(alarm, now) : null;
        alarm.SnoozeUntil = null;
        alarm.Refresh();
        Save();
        Changed?.Invoke();
    }

    public void Remove(AlarmItem alarm)
    {
        Alarms.Remove(alarm);
        Save();
        Changed?.Invoke();
    }

    /// <summary>أقرب تنبيه مفعّل (للنبذة).</summary>
    public AlarmItem? NextAlarm(DateTime now)
    {
        AlarmItem? best = null;
        foreach (var alarm in Alarms)
        {
            if (!alarm.Enabled || alarm.NextFireAt is null)
            {
                continue;
            }

            // The strict comparison keeps the first of equal times, in list order.
            if (best is null || alarm.NextFireAt < best.NextFireAt)
            {
                best = alarm;
            }
        }

        return best;
    }
}
