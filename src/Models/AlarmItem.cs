/*
 * One saved alarm: its time of day, how it repeats (once, daily, every N days, every few minutes
 * from a start time, or once on a set date), its sound, note and snooze length, and its armed
 * state (NextFireAt, SnoozeUntil, LastFiredDate). The read-only texts feed the alarms list and are
 * not saved; neither is IsRinging, so an alarm left ringing when the app closed rings again.
 * UpdateCountdown, called every tick, and Refresh, called after a change, raise PropertyChanged so
 * the bound list stays live.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using SolteBex.Services;

namespace SolteBex.Models;

public class AlarmItem : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Time of day (24-hour); for an interval alarm, the time of its first ring.</summary>
    public int Hour { get; set; }
    public int Minute { get; set; }

    /// <summary>Daily by default, as in the editor; a dated alarm keeps it too.</summary>
    public AlarmRepeat Repeat { get; set; } = AlarmRepeat.Daily;

    /// <summary>Days between rings for <see cref="AlarmRepeat.EveryNDays"/>.</summary>
    public int EveryNDays { get; set; } = 2;

    /// <summary>Minutes between rings for <see cref="AlarmRepeat.Interval"/>.</summary>
    public int IntervalMinutes { get; set; } = 15;

    /// <summary>The anchor of an interval alarm's grid; null starts it from now.</summary>
    public DateTime? StartAt { get; set; }

    /// <summary>The day of a dated alarm; a set date wins over Repeat.</summary>
    public DateTime? Date { get; set; }

    /// <summary>The day of the last trigger, rung or missed.</summary>
    public DateTime? LastFiredDate { get; set; }

    /// <summary>The armed ring time; null when disabled or when no later time exists.</summary>
    public DateTime? NextFireAt { get; set; }

    public DateTime? SnoozeUntil { get; set; }
    public int SnoozeMinutes { get; set; } = 5;

    /// <summary>True while its alarm window is open; runtime state only.</summary>
    [JsonIgnore]
    public bool IsRinging { get; set; }

    public bool Enabled { get; set; } = true;
    public string Note { get; set; } = "";

    /// <summary>The built-in sound's id, used when <see cref="SoundFile"/> is empty or missing.</summary>
    public string SoundId { get; set; } = "classic";

    /// <summary>A sound file chosen by the user, or empty for the built-in sound.</summary>
    public string SoundFile { get; set; } = "";

    [JsonIgnore]
    public bool IsDated => Date is not null;

    [JsonIgnore]
    public string TimeText => TimeFormat.Clock(Hour, Minute);

    /// <summary>The note, or a plain label when there is none.</summary>
    [JsonIgnore]
    public string NoteText => string.IsNullOrWhiteSpace(Note) ? "تنبيه بلا ملاحظة" : Note.Trim();

    /// <summary>How the alarm repeats, or its date for a dated alarm.</summary>
    [JsonIgnore]
    public string RepeatText
    {
        get
        {
            if (Date is { } d)
            {
                return $"بتاريخ {ArabicText.DayName(d.DayOfWeek)} {d.Day} {ArabicText.MonthName(d.Month)} {d.Year}";
            }

            return Repeat switch
            {
                AlarmRepeat.Daily => "يوميًا",
                AlarmRepeat.EveryNDays => EveryDaysText(Math.Max(1, EveryNDays)),
                AlarmRepeat.Interval => ArabicText.EveryDuration(Math.Max(1, IntervalMinutes)),
                _ => "مرة واحدة",
            };
        }
    }

    /// <summary>Whether the alarm is off, ringing, snoozed, armed (with its day and time) or spent.</summary>
    [JsonIgnore]
    public string StateText
    {
        get
        {
            if (!Enabled)
            {
                return "متوقف";
            }

            if (IsRinging)
            {
                return "يرن الآن";
            }

            if (SnoozeUntil is { } snooze && NextFireAt == snooze)
            {
                return "مؤجَّل حتى " + TimeFormat.Clock(snooze.Hour, snooze.Minute);
            }

            return NextFireAt is { } next ? "القادم: " + TimeFormat.DayAndClock(next) : "انتهى موعده";
        }
    }

    /// <summary>Time left as hh:mm:ss (hours may exceed 24); set by UpdateCountdown.</summary>
    [JsonIgnore]
    public string CountdownText { get; private set; } = "";

    /// <summary>True while the alarm is armed and its ring time is still ahead.</summary>
    [JsonIgnore]
    public bool IsCountingDown { get; private set; }

    /// <summary>
    /// Recomputes the countdown from <paramref name="now"/> and tells bound rows what changed.
    /// </summary>
    public void UpdateCountdown(DateTime now)
    {
        var counting = Enabled && !IsRinging && NextFireAt is { } target && target > now;
        var text = "";
        if (counting)
        {
            var left = NextFireAt!.Value - now;
            text = $"{(int)left.TotalHours:00}:{left.Minutes:00}:{left.Seconds:00}";
        }

        if (text != CountdownText)
        {
            CountdownText = text;
            OnPropertyChanged(nameof(CountdownText));
        }

        if (counting != IsCountingDown)
        {
            IsCountingDown = counting;
            OnPropertyChanged(nameof(IsCountingDown));
            OnPropertyChanged(nameof(StateText));
        }
    }

    /// <summary>Tells bound rows that the alarm's settings or state changed.</summary>
    public void Refresh()
    {
        foreach (var name in new[]
                 {
                     nameof(TimeText), nameof(NoteText), nameof(RepeatText), nameof(StateText),
                     nameof(CountdownText), nameof(IsCountingDown),
                 })
        {
            OnPropertyChanged(name);
        }
    }

    /// <summary>"كل يومين"، "كل 3 أيام"، "كل 11 يومًا" by Arabic number agreement.</summary>
    private static string EveryDaysText(int days) => days switch
    {
        1 => "يوميًا",
        2 => "كل يومين",
        <= 10 => $"كل {days} أيام",
        _ => $"كل {days} يومًا",
    };

    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
