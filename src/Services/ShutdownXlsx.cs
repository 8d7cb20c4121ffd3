/*
 * Converts shutdown schedules to and from a one-sheet workbook through XlsxService, one row per
 * schedule under Arabic headers. Export writes each schedule's display texts. Import reads all
 * rows and finds columns by header text, or falls back to the fixed order. It parses each row
 * leniently by keywords and drops rows that fail parsing or whose Key matches an existing or
 * earlier row. The tallies in ShutdownImportResult become the Arabic summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// Outcome of importing shutdown schedules from an .xlsx file.
/// </summary>
public class ShutdownImportResult
{
    /// <summary>
    /// Gets the new schedules that can be added immediately.
    /// </summary>
    public List<ShutdownSchedule> NewSchedules { get; } = [];

    /// <summary>
    /// Gets the number of valid schedules added from the workbook.
    /// </summary>
    public int Added => NewSchedules.Count;

    /// <summary>
    /// Gets or sets the number of rows skipped because an equivalent schedule exists already.
    /// </summary>
    public int Duplicates { get; set; }

    /// <summary>
    /// Gets or sets the number of rows skipped because they could not be parsed.
    /// </summary>
    public int Invalid { get; set; }

    /// <summary>
    /// Gets or sets a fatal read or file-access message.
    /// </summary>
    public string? FatalError { get; set; }

    /// <summary>
    /// Gets row-level validation problems, capped for status messages.
    /// </summary>
    public List<string> Problems { get; } = [];

    /// <summary>
    /// Creates a short Arabic status message for the completed import.
    /// </summary>
    /// <returns>The import summary or fatal error text.</returns>
    public string Summary()
    {
        // A fatal error replaces the counts entirely.
        if (FatalError is not null)
        {
            return FatalError;
        }

        // Clauses are appended only for non-zero counts. For example, 3 added and 1 duplicate
        // gives the base sentence plus the duplicates clause.
        var text = $"تم استيراد {Added} جدولة إغلاق";
        if (Duplicates > 0)
        {
            text += $"، وتجاهل {Duplicates} مكررة موجودة بالفعل";
        }

        if (Invalid > 0)
        {
            text += $"، وتجاهل {Invalid} صفًا غير صالح";
        }

        return text;
    }
}

/// <summary>
/// Excel (.xlsx) export/import of shutdown schedules, friendlier than raw JSON for sharing:
/// users can fill a spreadsheet and the app builds the schedule.
/// </summary>
public static class ShutdownXlsx
{
    /// <summary>
    /// Fixed column order that matches Keys index for index. BuildColumnMap falls back to this
    /// order when it recognizes too few headers.
    /// </summary>
    public static readonly string[] Headers = ["المشغّل", "الوقت", "المدة (ساعات)", "المدة (دقائق)", "التكرار", "الأيام", "الوضع", "الملاحظة", "مُفعّل"];
    /// <summary>
    /// Logical keys used by Cell; must stay aligned with Headers.
    /// </summary>
    private static readonly string[] Keys = ["trigger", "time", "hours", "minutes", "repeat", "days", "mode", "note", "enabled"];

    /// <summary>
    /// Writes schedules into a fresh .xlsx file.
    /// </summary>
    /// <param name="path">Destination .xlsx path.</param>
    /// <param name="schedules">Schedules to export.</param>
    public static void Export(string path, IEnumerable<ShutdownSchedule> schedules)
    {
        // Fields that do not apply to the trigger are written blank or as 0. On import the trigger
        // text decides which of these fields are read.
        var rows = new List<IReadOnlyList<object?>>();
        foreach (var sched in schedules)
        {
            // Time is zero-padded: hour 7 and minute 5 become 07:05.
            rows.Add([
                sched.Trigger == ShutdownTrigger.AtTime ? "في وقت" : "بعد مدة",
                sched.Trigger == ShutdownTrigger.AtTime ? $"{sched.Hour:00}:{sched.Minute:00}" : "",
                sched.Trigger == ShutdownTrigger.Duration ? sched.DurationHours : 0,
                sched.Trigger == ShutdownTrigger.Duration ? sched.DurationMinutes : 0,
                sched.RepeatText,
                sched.Repeat == ShutdownRepeat.SelectedDays ? sched.DaysText : "",
                sched.ModeText,
                sched.Note ?? "",
                sched.Enabled ? "نعم" : "لا",
            ]);
        }

        // Nine column widths, one per header.
        XlsxService.Write(path, "إغلاق الكمبيوتر", Headers, rows, [12, 10, 14, 14, 14, 30, 14, 30, 8]);
    }

    /// <summary>
    /// Reports problems through the result instead of throwing. The caller decides whether to add
    /// NewSchedules.
    /// </summary>
    public static ShutdownImportResult Import(string path, IEnumerable<ShutdownSchedule> existing)
    {
        var result = new ShutdownImportResult();
        List<List<string>> rows;
        try
        {
            rows = XlsxService.Read(path);
        }
        catch (Exception ex)
        {
            // The read exception's own message becomes the fatal text.
            result.FatalError = ex.Message;
            return result;
        }

        if (rows.Count == 0)
        {
            result.FatalError = "الملف فارغ";
            return result;
        }

        // The first row is skipped only if it looks like a header, but the column map is always
        // built from it. A data row there normally matches fewer than three headers, which
        // triggers the positional fallback.
        var start = LooksLikeHeader(rows[0]) ? 1 : 0;
        var map = BuildColumnMap(rows[0]);
        // Seeded with the keys of existing schedules, so both copies of existing schedules and
        // repeats within the file count as duplicates.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var sched in existing)
        {
            seen.Add(sched.Key());
        }

        for (var r = start; r < rows.Count; r++)
        {
            var row = rows[r];
            // Blank rows are skipped without counting as invalid.
            if (row.All(string.IsNullOrWhiteSpace))
            {
                continue;
            }

            if (!TryParseRow(row, map, out var sched, out var problem))
            {
                result.Invalid++;
                // Only the first eight problems are kept, while Invalid keeps counting. Row
                // numbers are 1-based, with the header counted as row 1.
                if (result.Problems.Count < 8)
                {
                    result.Problems.Add($"صف {r + 1}: {problem}");
                }

                continue;
            }

            // HashSet.Add returns false for a key already present, so one call both detects and
            // records the schedule.
            if (!seen.Add(sched.Key()))
            {
                result.Duplicates++;
                continue;
            }

            result.NewSchedules.Add(sched);
        }

        // A file whose rows are all blank, or that holds only a header, is reported as having no
        // schedule rows.
        if (result.Added == 0 && result.Duplicates == 0 && result.Invalid == 0)
        {
            result.FatalError = "لا توجد صفوف جدولة في الملف";
        }

        return result;
    }

    /// <summary>
    /// Detects whether the first row contains recognizable shutdown-schedule headers.
    /// </summary>
    /// <param name="row">First worksheet row.</param>
    /// <returns><see langword="true"/> when the row appears to contain headers.</returns>
    private static bool LooksLikeHeader(List<string> row)
    {
        foreach (var cell in row)
        {
            if (string.IsNullOrWhiteSpace(cell))
            {
                continue;
            }

            foreach (var header in Headers)
            {
                // Matches on the header text before its first space. A single matching cell is
                // enough to treat the row as a header.
                if (cell.Trim().StartsWith(header.Split(' ')[0], StringComparison.Ordinal))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static Dictionary<string, int> BuildColumnMap(List<string> headerRow)
    {
        // Each recognized header cell maps its key to the cell's column index; a later repeat of a
        // header overwrites the earlier one. Several alternative spellings are accepted for the
        // trigger, days and enabled columns.
        var map = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var c = 0; c < headerRow.Count; c++)
        {
            var text = headerRow[c].Trim();
            if (text.Length == 0)
            {
                continue;
            }

            if (text.StartsWith("المشغّل") || text.StartsWith("المشغل") || text.StartsWith("النوع"))
            {
                map["trigger"] = c;
            }
            else if (text.StartsWith("الوقت")) { map["time"] = c; }
            else if (text.StartsWith("المدة (ساعات")) { map["hours"] = c; }
            else if (text.StartsWith("المدة (دقائق")) { map["minutes"] = c; }
            else if (text.StartsWith("التكرار")) { map["repeat"] = c; }
            else if (text.StartsWith("الأيام") || text.StartsWith("الايام")) { map["days"] = c; }
            else if (text.StartsWith("الوضع")) { map["mode"] = c; }
            else if (text.StartsWith("الملاحظة")) { map["note"] = c; }
            else if (text.StartsWith("مُفعّل") || text.StartsWith("مفعّل") || text.StartsWith("مفعل"))
            {
                map["enabled"] = c;
            }
        }

        // With fewer than three recognized headers, the row is treated as unlabeled and columns
        // are assumed to follow Headers order.
        if (map.Count < 3)
        {
            map.Clear();
            for (var i = 0; i < Headers.Length; i++)
            {
                map[Keys[i]] = i;
            }
        }

        return map;
    }

    /// <summary>
    /// Reads one cell by logical column key.
    /// </summary>
    /// <param name="row">Row cells.</param>
    /// <param name="map">Column key map.</param>
    /// <param name="key">Logical column key.</param>
    /// <returns>The trimmed cell text, or an empty string when missing.</returns>
    private static string Cell(List<string> row, Dictionary<string, int> map, string key)
    {
        if (!map.TryGetValue(key, out var col))
        {
            return "";
        }

        // A missing key and a column beyond the row's end both read as empty, so short rows parse
        // with defaults.
        return col < 0 || col >= row.Count ? "" : row[col].Trim();
    }

    /// <summary>
    /// Returns false with an Arabic problem text at the first failure; otherwise it fills and
    /// normalizes the new schedule.
    /// </summary>
    private static bool TryParseRow(List<string> row, Dictionary<string, int> map, out ShutdownSchedule schedule, out string problem)
    {
        schedule = new ShutdownSchedule();
        problem = "";
        var triggerText = Cell(row, map, "trigger");
        var timeText = Cell(row, map, "time");
        var hoursText = Cell(row, map, "hours");
        var minutesText = Cell(row, map, "minutes");

        var hasTime = AlarmXlsx.TryParseTime(timeText, out var hour, out var minute);
        // hasDuration only decides which error text is used: a zero duration or an unreadable one.
        var hasDuration = int.TryParse(hoursText, out _) || int.TryParse(minutesText, out _);
        ShutdownTrigger trigger;
        // The at-time keyword is checked first, so text containing both keywords counts as
        // at-time. With no keyword, a readable time implies at-time and anything else implies a
        // duration.
        if (triggerText.Contains("وقت", StringComparison.Ordinal))
        {
            trigger = ShutdownTrigger.AtTime;
        }
        else if (triggerText.Contains("مدة", StringComparison.Ordinal) || triggerText.Contains("بعد", StringComparison.Ordinal))
        {
            trigger = ShutdownTrigger.Duration;
        }
        else
        {
            trigger = hasTime ? ShutdownTrigger.AtTime : ShutdownTrigger.Duration;
        }

        schedule.Trigger = trigger;
        if (trigger is ShutdownTrigger.AtTime)
        {
            if (!hasTime)
            {
                problem = "وقت غير صالح (استخدم مثلًا 23:00)";
                return false;
            }

            schedule.Hour = hour;
            schedule.Minute = minute;
        }
        else
        {
            // Hours are clamped to 0–999 and minutes to 0–59, so 90 minutes becomes 59, not 1 h 30
            // min. Non-numeric cells count as 0.
            schedule.DurationHours = int.TryParse(hoursText, out var hours) ? Math.Clamp(hours, 0, 999) : 0;
            schedule.DurationMinutes = int.TryParse(minutesText, out var minutes) ? Math.Clamp(minutes, 0, 59) : 0;
            if (schedule.DurationHours == 0 && schedule.DurationMinutes == 0)
            {
                // Example: hours "0" and a blank minutes cell give the zero message; hours "x" and
                // blank minutes give the unreadable message.
                problem = hasDuration ? "المدة صفر" : "مدة غير صالحة (اكتب عدد الساعات أو الدقائق)";
                return false;
            }
        }

        var repeatText = Cell(row, map, "repeat");
        // Selected days is checked before daily. Anything unrecognized, including a blank cell,
        // means once.
        if (repeatText.Contains("أيام", StringComparison.Ordinal) || repeatText.Contains("ايام", StringComparison.Ordinal))
        {
            schedule.Repeat = ShutdownRepeat.SelectedDays;
        }
        else if (repeatText.Contains("يومي", StringComparison.Ordinal))
        {
            schedule.Repeat = ShutdownRepeat.Daily;
        }
        else
        {
            schedule.Repeat = ShutdownRepeat.Once;
        }

        var daysText = Cell(row, map, "days");
        if (schedule.Repeat is ShutdownRepeat.SelectedDays)
        {
            // Days are read only for a selected-days repeat; listed days on any other repeat are
            // ignored.
            ApplyDays(schedule, daysText);
            if (!schedule.Days.Any(static d => d))
            {
                problem = "التكرار «أيام محددة» بلا أيام";
                return false;
            }
        }

        var modeText = Cell(row, map, "mode");
        // Unrecognized or blank mode text falls back to Normal.
        if (modeText.Contains("إجباري", StringComparison.Ordinal) || modeText.Contains("اجبارى", StringComparison.Ordinal))
        {
            schedule.Mode = ShutdownMode.Force;
        }
        else if (modeText.Contains("سكون", StringComparison.Ordinal))
        {
            schedule.Mode = ShutdownMode.Sleep;
        }
        else if (modeText.Contains("إسبات", StringComparison.Ordinal) || modeText.Contains("اسبات", StringComparison.Ordinal))
        {
            schedule.Mode = ShutdownMode.Hibernate;
        }
        else
        {
            schedule.Mode = ShutdownMode.Normal;
        }

        schedule.Note = Cell(row, map, "note");
        var enabledText = Cell(row, map, "enabled");
        // Enabled is the default. Only a cell containing the text Export writes for false, "false"
        // in any case, or exactly "0" disables the row; a blank cell means enabled.
        schedule.Enabled = !enabledText.Contains("لا", StringComparison.Ordinal) && !enabledText.Equals("false", StringComparison.OrdinalIgnoreCase) && enabledText != "0";
        // Normalize runs last so that its corrections apply to the fully parsed row.
        schedule.Normalize();
        return true;
    }

    /// <summary>
    /// Turns on each weekday whose Arabic name appears anywhere in the text, whatever the order or
    /// separator. It never clears days already set, and blank text changes nothing.
    /// </summary>
    public static void ApplyDays(ShutdownSchedule schedule, string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        foreach (DayOfWeek day in Enum.GetValues<DayOfWeek>())
        {
            var name = ArabicText.DayName(day);
            if (name.Length > 0 && text.Contains(name, StringComparison.Ordinal))
            {
                schedule.SetDay(day, true);
            }
        }
    }
}
