/*
 * One saved power-off schedule: what happens (Mode), when (Trigger with a duration, a time of day
 * or a date), how it repeats, on which weekdays, and its armed state (NextFireAt and the warning
 * progress). The read-only texts feed the schedules list and the xlsx export; they are not saved.
 * UpdateCountdown, called every tick, raises PropertyChanged so the list's countdown stays live
 * between rebuilds.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using SolteBex.Services;

namespace SolteBex.Models;

public class ShutdownSchedule : INotifyPropertyChanged
{
    /// <summary>Weekdays in display order, Saturday first, as the editor shows them.</summary>
    private static readonly DayOfWeek[] DayOrder =
    {
        DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday,
        DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
    };

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Blank until ShutdownService.Add gives it a GUID.</summary>
    public string Id { get; set; } = "";
    public ShutdownMode Mode { get; set; } = ShutdownMode.Normal;
    public ShutdownTrigger Trigger { get; set; } = ShutdownTrigger.Duration;
    public ShutdownRepeat Repeat { get; set; } = ShutdownRepeat.Once;

    /// <summary>Time of day (24-hour) for AtTime and OnDate triggers.</summary>
    public int Hour { get; set; }
    public int Minute { get; set; }

    /// <summary>Length of a Duration trigger.</summary>
    public int DurationHours { get; set; }
    public int DurationMinutes { get; set; }

    /// <summary>The day of an OnDate trigger; only its calendar date is used.</summary>
    public DateTime? Date { get; set; }

    /// <summary>Selected weekdays for SelectedDays, indexed by DayOfWeek (Sunday = 0).</summary>
    public bool[] Days { get; set; } = new bool[7];

    public bool Enabled { get; set; } = true;
    public string Note { get; set; } = "";

    /// <summary>The armed target; null when disabled or when no later time exists.</summary>
    public DateTime? NextFireAt { get; set; }

    /// <summary>The last fixed warning threshold shown for <see cref="WarnedFor"/>.</summary>
    public int LastWarnedMinutes { get; set; } = ShutdownWarnings.NothingYet;

    /// <summary>The target the warning progress belongs to.</summary>
    public DateTime? WarnedFor { get; set; }

    /// <summary>Enabled and armed, so it will fire and warn.</summary>
    [JsonIgnore]
    public bool IsActive => Enabled && NextFireAt is not null;

    /// <summary>Arabic phrase for what this schedule does, e.g. for warnings.</summary>
    [JsonIgnore]
    public string ActionPhrase => ShutdownExecutor.ActionPhrase(Mode);

    public bool IsDaySelected(DayOfWeek day) => Days is { Length: 7 } && Days[(int)day];

    public void SetDay(DayOfWeek day, bool selected)
    {
        if (Days is not { Length: 7 })
        {
            Days = FixDays(Days);
        }

        Days[(int)day] = selected;
    }

    /// <summary>
    /// Brings fields into range: time of day to 0..23 / 0..59, duration to 0..999 hours and
    /// 0..59 minutes, a seven-entry Days array (keeping the entries there are) and a non-null Note.
    /// </summary>
    public void Normalize()
    {
        Hour = Math.Clamp(Hour, 0, 23);
        Minute = Math.Clamp(Minute, 0, 59);
        DurationHours = Math.Clamp(DurationHours, 0, 999);
        DurationMinutes = Math.Clamp(DurationMinutes, 0, 59);
        if (Days is not { Length: 7 })
        {
            Days = FixDays(Days);
        }

        Note ??= "";
    }

    private static bool[] FixDays(bool[]? days)
    {
        var fixedDays = new bool[7];
        if (days is not null)
        {
            Array.Copy(days, fixedDays, Math.Min(days.Length, 7));
        }

        return fixedDays;
    }

    /// <summary>
    /// Identity for duplicate detection on import: the fields that decide what happens and when.
    /// Enabled, the armed state and the Id are left out.
    /// </summary>
    public string Key()
    {
        var when = Trigger switch
        {
            ShutdownTrigger.Duration => $"{DurationHours}:{DurationMinutes}",
            ShutdownTrigger.OnDate => $"{Date:yyyy-MM-dd} {Hour}:{Minute}",
            _ => $"{Hour}:{Minute}",
        };
        var repeat = Trigger is ShutdownTrigger.OnDate ? ShutdownRepeat.Once : Repeat;
        var days = repeat is ShutdownRepeat.SelectedDays
            ? string.Concat(Enumerable.Range(0, 7).Select(i => IsDaySelected((DayOfWeek)i) ? '1' : '0'))
            : "";
        return $"{Trigger}|{when}|{repeat}|{days}|{Mode}|{(Note ?? "").Trim()}";
    }

    /// <summary>One Arabic sentence: the action, when it happens and how it repeats, then the note.</summary>
    public string Describe()
    {
        var when = Trigger switch
        {
            ShutdownTrigger.Duration => "بعد " + ArabicText.Duration(DurationSpan),
            ShutdownTrigger.OnDate => $"يوم {DaysText} الساعة {TimeText}",
            _ => $"الساعة {TimeText}",
        };
        var text = $"{ActionPhrase} {when}";
        if (Trigger is not ShutdownTrigger.OnDate)
        {
            text += Repeat is ShutdownRepeat.SelectedDays ? $" — أيام: {DaysText}" : $" — {RepeatText}";
        }

        return string.IsNullOrWhiteSpace(Note) ? text : $"{text} ({Note.Trim()})";
    }

    private TimeSpan DurationSpan => TimeSpan.FromMinutes(DurationHours * 60 + DurationMinutes);

    /// <summary>The editor's repeat choice; a dated schedule always runs once.</summary>
    [JsonIgnore]
    public string RepeatText => Trigger is ShutdownTrigger.OnDate ? "مرة واحدة" : Repeat switch
    {
        ShutdownRepeat.Daily => "يوميًا",
        ShutdownRepeat.SelectedDays => "أيام محددة",
        _ => "مرة واحدة",
    };

    /// <summary>
    /// The selected weekday names (Saturday first) for a selected-days repeat, the date for a
    /// dated schedule, and the repeat text otherwise.
    /// </summary>
    [JsonIgnore]
    public string DaysText
    {
        get
        {
            if (Trigger is ShutdownTrigger.OnDate)
            {
                return Date is { } d
                    ? $"{ArabicText.DayName(d.DayOfWeek)} {d.Day} {ArabicText.MonthName(d.Month)} {d.Year}"
                    : "بلا تاريخ";
            }

            if (Repeat is not ShutdownRepeat.SelectedDays)
            {
                return RepeatText;
            }

            var names = DayOrder.Where(IsDaySelected).Select(ArabicText.DayName).ToList();
            return names.Count == 0 ? "لم يُختر أي يوم" : string.Join("، ", names);
        }
    }

    /// <summary>The editor's mode choice; xlsx import reads it back by keyword.</summary>
    [JsonIgnore]
    public string ModeText => Mode switch
    {
        ShutdownMode.Force => "إغلاق إجباري",
        ShutdownMode.Sleep => "سكون (Sleep)",
        ShutdownMode.Hibernate => "إسبات (Hibernate)",
        _ => "إغلاق عادي",
    };

    /// <summary>The clock time, or for a duration its length as "بعد h:mm".</summary>
    [JsonIgnore]
    public string TimeText => Trigger is ShutdownTrigger.Duration
        ? $"بعد {DurationHours}:{DurationMinutes:00}"
        : TimeFormat.Clock(Hour, Minute);

    /// <summary>The note, or the action when there is none.</summary>
    [JsonIgnore]
    public string NoteText => string.IsNullOrWhiteSpace(Note) ? ActionPhrase : Note.Trim();

    /// <summary>The mode and whether the schedule is running, stopped or past.</summary>
    [JsonIgnore]
    public string StateText
    {
        get
        {
            var state = !Enabled ? "موقوفة" : NextFireAt is null ? "انتهى موعدها" : "مفعّلة";
            return $"{ModeText} · {state}";
        }
    }

    /// <summary>Time left as h:mm:ss (hours may exceed 24); set by UpdateCountdown.</summary>
    [JsonIgnore]
    public string CountdownText { get; private set; } = "";

    /// <summary>True while the schedule is armed and its target is still ahead.</summary>
    [JsonIgnore]
    public bool IsCountingDown { get; private set; }

    /// <summary>
    /// Recomputes the countdown from <paramref name="now"/> and tells bound rows what changed.
    /// </summary>
    public void UpdateCountdown(DateTime now)
    {
        var counting = Enabled && NextFireAt is { } target && target > now;
        var text = "";
        if (counting)
        {
            var left = NextFireAt!.Value - now;
            text = $"{(int)left.TotalHours}:{left.Minutes:00}:{left.Seconds:00}";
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

    private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
