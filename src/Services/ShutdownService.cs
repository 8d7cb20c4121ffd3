/*
 * Keeps a live list of shutdown schedules that views can bind to, saves it as JSON after changes,
 * and is driven by a once-a-second Tick. Add, Update, Restart and Cancel each check or reset a
 * schedule's next fire time and warning state, then save and raise Changed. Tick refreshes
 * countdowns and re-arms enabled schedules that have lost their target. It also raises WarningDue
 * at fixed thresholds and hands due schedules to Fire. Fire raises AboutToFire and runs the action
 * through Execute. It then computes the next occurrence from the planned time, disables schedules
 * that do not repeat, saves, and raises Changed and then Fired.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Holds the PC-shutdown schedules, keeps them firing, and raises events the UI uses to warn
/// before and react when a shutdown schedule fires. The clock ticks it once a second.
/// </summary>
public class ShutdownService
{
    /// <summary>Persisted file name (watched by the data-folder sync).</summary>
    public const string FileName = "shutdowns.json";
    /// <summary>Previous single-schedule file, imported once if still present.</summary>
    private const string LegacyFileName = "shutdown.json";
    /// <summary>
    /// Observable so that bound views update on add and remove. Add, Update, Remove, Cancel and
    /// Restart each call Save after changing a schedule, so the file follows this list.
    /// </summary>
    public ObservableCollection<ShutdownSchedule> Schedules { get; } = [];

    /// <summary>Fired when a fixed warning threshold is reached (schedule, whole minutes left).</summary>
    public event Action<ShutdownSchedule, int>? WarningDue;

    /// <summary>Fires just before execution (the UI closes everything owned cleanly on this).</summary>
    public event Action<ShutdownSchedule>? AboutToFire;

    /// <summary>Fires after execution (re-arm / cleanup state).</summary>
    public event Action<ShutdownSchedule>? Fired;

    /// <summary>Fires after any change to the schedules (UI refresh hook).</summary>
    public event Action? Changed;

    /// <summary>
    /// The latest Arabic status text. Adding, updating, removing, cancelling, restarting, warnings
    /// and Execute all overwrite it, so it reflects whichever of these happened most recently.
    /// </summary>
    public string LastMessage { get; private set; } = "";

    /// <summary>
    /// Each incoming schedule is normalized but not armed here. An enabled schedule with a null
    /// NextFireAt is armed later, on the first Tick.
    /// </summary>
    public ShutdownService(IEnumerable<ShutdownSchedule> schedules)
    {
        foreach (var schedule in schedules)
        {
            schedule.Normalize();
            Schedules.Add(schedule);
        }
    }

    /// <summary>
    /// Loads persisted schedules, importing the single legacy record once when the new
    /// list file does not exist yet.
    /// </summary>
    /// <returns>The loaded schedules (possibly empty).</returns>
    public static List<ShutdownSchedule> Load()
    {
        // The legacy import also runs when the new file exists but holds zero schedules, because
        // only the count is checked.
        var schedules = StorageService.Load(FileName, static () => new List<ShutdownSchedule>());
        if (schedules.Count > 0)
        {
            return schedules;
        }

        // The legacy file holds a single object, not a list. The factory supplies null as the
        // fallback value.
        var legacy = StorageService.Load<ShutdownSchedule?>(LegacyFileName, static () => null);
        if (legacy is not null)
        {
            legacy.Normalize();
            // Only a record that still had a pending fire time is switched on. A record without
            // one keeps whatever Enabled value it had.
            if (legacy.NextFireAt is not null)
            {
                legacy.Enabled = true; // the old single schedule was the visible "armed" state
            }

            // Nothing is written here. The import becomes persistent the next time Save runs.
            schedules.Add(legacy);
        }

        return schedules;
    }

    /// <summary>
    /// Saves a snapshot array of the current list rather than the live collection.
    /// </summary>
    public void Save() => StorageService.Save<ShutdownSchedule[]>(FileName, [.. Schedules]);

    /// <summary>
    /// Recomputes a schedule's next fire time when it has none (fresh) or it has already passed.
    /// Disabled schedules get no next fire time.
    /// </summary>
    /// <param name="schedule">The schedule to refresh.</param>
    /// <param name="now">Current local time.</param>
    public void EnsureNextFire(ShutdownSchedule schedule, DateTime now)
    {
        // Normalize runs first so that the enabled check and the scheduler see corrected fields.
        schedule.Normalize();
        if (!schedule.Enabled)
        {
            schedule.NextFireAt = null;
            return;
        }

        // A future fire time is kept together with its warning progress. For example, with now at
        // 22:00 and NextFireAt at 23:00 the method returns here unchanged; only a missing or past
        // time is recomputed.
        if (schedule.NextFireAt is { } next && next > now)
        {
            return;
        }

        // A new target resets the warning state, so the 30/15/5/1 cycle starts over.
        // NextOccurrence can return null, which leaves the schedule enabled but unarmed.
        schedule.NextFireAt = ShutdownScheduler.NextOccurrence(schedule, now);
        schedule.LastWarnedMinutes = ShutdownWarnings.NothingYet;
        schedule.WarnedFor = null;
    }

    /// <summary>
    /// Creates a new enabled schedule from caller input.
    /// </summary>
    /// <param name="schedule">The proposed schedule.</param>
    /// <param name="now">Current local time used for arming.</param>
    /// <param name="message">Receives a user-facing status or validation message.</param>
    /// <returns><see langword="true"/> when the schedule was valid and added; otherwise <see langword="false"/>.</returns>
    public bool Add(ShutdownSchedule schedule, DateTime now, out string message)
    {
        // Validate normalizes the schedule in place, so the schedule is modified even when it is
        // rejected.
        if (Validate(schedule) is { } problem)
        {
            message = problem;
            return false;
        }

        // A new GUID in "N" format (32 hex digits, no hyphens) is assigned only when Id is blank.
        // A supplied Id is kept as given.
        if (string.IsNullOrWhiteSpace(schedule.Id))
        {
            schedule.Id = Guid.NewGuid().ToString("N");
        }

        // The schedule is armed before it joins the list, so Tick never finds it there without a
        // computed target.
        EnsureNextFire(schedule, now);
        Schedules.Add(schedule);
        Save();
        message = $"تمت إضافة الجدولة: {schedule.Describe()}";
        LastMessage = message;
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Works on a schedule object the caller has already edited in place; nothing is added to or
    /// replaced in Schedules.
    /// </summary>
    public bool Update(ShutdownSchedule schedule, DateTime now, out string message)
    {
        if (Validate(schedule) is { } problem)
        {
            message = problem;
            return false;
        }

        // Clearing NextFireAt forces EnsureNextFire to recompute from now instead of keeping the
        // old future target. The recompute also resets the warning state.
        schedule.NextFireAt = null;
        EnsureNextFire(schedule, now);
        Save();
        message = $"تم تحديث الجدولة: {schedule.Describe()}";
        LastMessage = message;
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Removes by reference. If the schedule is not in the list, the list is unchanged but it is
    /// still saved and Changed is still raised.
    /// </summary>
    public void Remove(ShutdownSchedule schedule)
    {
        Schedules.Remove(schedule);
        LastMessage = "تم حذف الجدولة";
        Save();
        Changed?.Invoke();
    }

    /// <summary>
    /// Disables and disarms the schedule without removing it. The warning state is cleared so that
    /// a later re-arm warns from the start.
    /// </summary>
    public void Cancel(ShutdownSchedule schedule)
    {
        schedule.Enabled = false;
        schedule.NextFireAt = null;
        schedule.LastWarnedMinutes = ShutdownWarnings.NothingYet;
        schedule.WarnedFor = null;
        LastMessage = "تم إلغاء جدولة الإغلاق";
        Save();
        Changed?.Invoke();
    }

    /// <summary>
    /// Re-arms a schedule the user edited, even while it is running: normalizes it first
    /// (so a duration typed without Enter still counts),
    /// refuses nonsense (a zero duration re-armed now fires instantly) and
    /// recomputes the next fire from now.
    /// </summary>
    /// <param name="schedule">The existing schedule to update.</param>
    /// <param name="now">Current local time.</param>
    /// <param name="message">Receives a user-facing status or validation message.</param>
    /// <returns><see langword="true"/> when the schedule was valid and updated; otherwise <see langword="false"/>.</returns>
    public bool Restart(ShutdownSchedule schedule, DateTime now, out string message)
    {
        // Only the zero-duration case is rejected up front. A time that cannot recur is caught by
        // NextOccurrence returning null.
        schedule.Normalize();
        if (schedule.Trigger is ShutdownTrigger.Duration && schedule.DurationHours == 0 && schedule.DurationMinutes == 0)
        {
            message = "حدّد مدة أكبر من صفر (ساعات أو دقائق) ثم اضغط «حفظ» قبل إعادة التشغيل.";
            return false;
        }

        // Computed before Enabled or NextFireAt is touched, so a refused restart leaves both as
        // they were.
        var next = ShutdownScheduler.NextOccurrence(schedule, now);
        if (next is null)
        {
            message = "هذا الموعد مضى ولن يتكرر. عدّل الوقت أو التكرار ثم اضغط «حفظ».";
            return false;
        }

        schedule.Enabled = true;
        schedule.NextFireAt = next;
        schedule.LastWarnedMinutes = ShutdownWarnings.NothingYet;
        schedule.WarnedFor = null;
        // The countdown is refreshed at once, so it shows the new target without waiting for the
        // next Tick.
        schedule.UpdateCountdown(now);
        Save();
        LastMessage = $"أُعيد تشغيل الجدولة، والموعد القادم: {DescribeTarget(schedule)}.";
        message = LastMessage;
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Validates a proposed schedule.
    /// </summary>
    /// <param name="schedule">The schedule to validate.</param>
    /// <returns>An Arabic validation message when invalid; otherwise <see langword="null"/>.</returns>
    public static string? Validate(ShutdownSchedule schedule)
    {
        // Normalizes in place before checking, so callers see the corrected schedule afterwards.
        schedule.Normalize();
        if (schedule.Trigger is ShutdownTrigger.Duration && schedule.DurationHours == 0 && schedule.DurationMinutes == 0)
        {
            return "حدّد مدة أكبر من صفر (ساعات أو دقائق).";
        }

        // Applies only to at-time schedules that repeat on selected days. These need a seven-entry
        // Days array with at least one day set.
        if (schedule.Trigger is ShutdownTrigger.AtTime
            && schedule.Repeat is ShutdownRepeat.SelectedDays
            && (schedule.Days is null || schedule.Days.Length != 7 || !schedule.Days.Any(static d => d)))
        {
            return "اختر يومًا واحدًا على الأقل من الأيام المحددة.";
        }

        return null;
    }

    /// <summary>
    /// Returns the earliest enabled schedule that has a target, or null if there is none. OrderBy
    /// is stable, so ties keep list order.
    /// </summary>
    public ShutdownSchedule? NextSchedule(DateTime now) =>
        Schedules.Where(static s => s.Enabled && s.NextFireAt is not null)
                 .OrderBy(static s => s.NextFireAt)
                 .FirstOrDefault();

    /// <summary>
    /// Called by the clock once a second: refreshes countdowns and warns / fires schedules
    /// whose target time has arrived.
    /// </summary>
    /// <param name="now">Current local system time.</param>
    public void Tick(DateTime now)
    {
        // Every countdown is refreshed, including those of disabled schedules, before anything
        // warns or fires.
        foreach (var schedule in Schedules)
        {
            schedule.UpdateCountdown(now);
        }

        // Iterates a copy, so event handlers that add or remove schedules during this loop do not
        // break the enumeration.
        foreach (var schedule in Schedules.ToList())
        {
            if (!schedule.Enabled)
            {
                continue;
            }

            // An enabled schedule with no target is re-armed here and saved only if arming
            // succeeded. If it is still null, it is retried on the next tick.
            if (schedule.NextFireAt is not { } target)
            {
                EnsureNextFire(schedule, now);
                if (schedule.NextFireAt is not { } recovered)
                {
                    continue;
                }

                Save();
                target = recovered;
            }

            // MinutesLeft rounds up, so a target 30 seconds away reports 1. Only reaching or
            // passing the target gives 0.
            var minutesLeft = ShutdownWarnings.MinutesLeft(now, target);
            if (minutesLeft <= 0)
            {
                Fire(schedule, now);
                continue;
            }

            // Warning progress counts only if it was recorded for this exact target. For example,
            // if 15 was recorded for today 23:00 and the target is now tomorrow 23:00, lastWarned
            // becomes 31 and the 30-minute warning can show again.
            var lastWarned = schedule.WarnedFor == target ? schedule.LastWarnedMinutes : ShutdownWarnings.NothingYet;
            // At most one threshold advances per tick. Starting with 4 minutes left and nothing
            // shown, successive ticks record 30, then 15, then 5, each raising WarningDue with 4.
            if (ShutdownWarnings.NextThreshold(minutesLeft, lastWarned) is { } threshold)
            {
                // Saved immediately so that a restarted app does not repeat warnings already shown
                // for this target.
                schedule.LastWarnedMinutes = threshold;
                schedule.WarnedFor = target;
                Save();
                LastMessage = ShutdownWarnings.Message(minutesLeft, schedule.ActionPhrase);
                AppRuntime.Log($"shutdown warning {threshold} for {schedule.Id}: {minutesLeft} min left");
                WarningDue?.Invoke(schedule, minutesLeft);
            }
        }
    }

    private void Fire(ShutdownSchedule schedule, DateTime now)
    {
        // The next occurrence is based on the planned time rather than the tick time, so a late
        // tick does not shift a repeating schedule. now is used only when no target exists.
        var firedAt = schedule.NextFireAt ?? now;
        // AboutToFire is raised before Execute, and the follow-up state is written only after
        // Execute returns.
        AboutToFire?.Invoke(schedule);
        Execute(schedule);

        var next = ShutdownScheduler.NextAfterFire(schedule, firedAt);
        // A schedule missed for several days fires once, then moves on past now at its time of day.
        while (next is { } due && due <= now) next = ShutdownScheduler.NextAfterFire(schedule, due);
        schedule.NextFireAt = next;
        schedule.LastWarnedMinutes = ShutdownWarnings.NothingYet;
        schedule.WarnedFor = null;
        // A null next occurrence means the schedule does not repeat. It is then disabled so that
        // Tick skips it.
        if (next is null)
        {
            schedule.Enabled = false;
        }

        // The state is persisted before Changed and then Fired are raised.
        Save();
        Changed?.Invoke();
        Fired?.Invoke(schedule);
    }

    /// <summary>
    /// Executes a schedule and records the result for diagnostics and localized UI messages.
    /// </summary>
    /// <param name="schedule">Schedule to execute.</param>
    /// <returns>The execution result.</returns>
    public ShutdownRunResult Execute(ShutdownSchedule schedule)
    {
        // Public, so an action can be run directly without updating NextFireAt or the warning
        // state. The log shows "-" when the result has no exit code.
        var result = ShutdownExecutor.Execute(schedule.Mode);
        LastMessage = result.Message;
        LastResult = result;
        AppRuntime.Log($"shutdown fire ({result.Outcome}, exit {result.ExitCode?.ToString() ?? "-"}): {result.Message}");
        return result;
    }

    public ShutdownRunResult? LastResult { get; private set; }

    /// <summary>
    /// Returns empty when the schedule is unarmed. A duration schedule is described by its
    /// configured length; an at-time schedule by the weekday name and 24-hour HH:mm of its target.
    /// </summary>
    public string DescribeTarget(ShutdownSchedule schedule)
    {
        if (schedule.NextFireAt is not { } target)
        {
            return "";
        }

        return schedule.Trigger is ShutdownTrigger.Duration
            ? $"بعد {schedule.DurationHours} ساعة و{schedule.DurationMinutes} دقيقة"
            : $"{ArabicText.DayName(target.DayOfWeek)} {target:HH:mm}";
    }
}
