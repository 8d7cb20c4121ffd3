/*
 * Moves alarms between the app and a one-sheet Excel workbook through the xlsx service, and
 * reports the outcome of an import in an ImportResult. Export writes one row per alarm, in the
 * column order of Headers. Import reads the rows and decides whether the first one is a header. It
 * maps header text to field keys, or falls back to fixed positions, and parses each row into a new
 * alarm. Each non-blank row is counted as added, duplicate or invalid. Duplicates are judged by
 * Key against both the existing alarms and the rows already accepted.
 */
using System.Globalization;
using SolteBex.Models;

namespace SolteBex.Services;

/// <summary>
/// نتيجة استيراد تنبيهات: ما أُضيف فعلًا وما رُفض وسبب ذلك.
/// </summary>
public class ImportResult
{
    public List<AlarmItem> NewAlarms { get; } = new();

    /// <summary>صفوف مكررة موجودة أصلا (نفس الوقت والتكرار والملاحظة والتاريخ).</summary>
    public int Duplicates { get; set; }

    /// <summary>صفوف بلا وقت صالح.</summary>
    public int Invalid { get; set; }

    /// <summary>ملف غير صالح أو فارغ: سبب لا يُستخرج له جدول.</summary>
    public string? FatalError { get; set; }

    /// <summary>
    /// Holds at most eight row messages; Invalid keeps counting past that.
    /// </summary>
    public List<string> Problems { get; } = new();

    public int Added => NewAlarms.Count;

    /// <summary>
    /// A fatal error replaces the whole summary; otherwise the duplicate and invalid clauses are
    /// appended only when their counts are above zero.
    /// </summary>
    public string Summary()
    {
        if (FatalError is not null)
        {
            return FatalError;
        }

        var title = $"تم استيراد {Added} تنبيهًا";
        if (Duplicates > 0)
        {
            title += $"، وتجاهل {Duplicates} مكررًا موجودًا بالفعل";
        }

        if (Invalid > 0)
        {
            title += $"، وتجاهل {Invalid} صفًا غير صالح";
        }

        return title;
    }
}

/// <summary>
/// تصدير تنبيهات «مسار سي» واستيرادها من Excel. إعادة استيراد الملف نفسه
/// لا تعطي صفوفًا مزدوجة.
/// </summary>
public static class AlarmXlsx
{
    /// <summary>
    /// This order is both the export column order and the fixed import order, index for index with
    /// Keys; LooksLikeHeader matches on the first word of each header.
    /// </summary>
    public static readonly string[] Headers =
    {
        "الوقت",        // hh:mm
        "التكرار",      // مرة واحدة / يوميًا / كل عدد أيام
        "كل عدد أيام",
        "النغمة",
        "ملف الصوت",
        "الملاحظة",
        "التأجيل (دقائق)",
        "مُفعّل",
        "التاريخ",      // 2026-12-20 للتنبيه بتاريخ محدد وتبقى الخلايا فارغة للمتكرر
    };

    private static readonly string[] Keys =
    {
        "time", "repeat", "everyN", "sound", "soundFile", "note", "snooze", "enabled", "date",
    };

    public static void Export(string path, IEnumerable<AlarmItem> alarms)
    {
        var rows = new List<IReadOnlyList<object?>>();
        foreach (var alarm in alarms)
        {
            // Cells follow Headers: the days count is 0 unless the alarm repeats every N days,
            // missing text becomes an empty string, and the date is yyyy-MM-dd or empty.
            rows.Add(new object?[]
            {
                $"{alarm.Hour:00}:{alarm.Minute:00}",
                RepeatText(alarm),
                alarm.Repeat == AlarmRepeat.EveryNDays ? alarm.EveryNDays : 0,
                SoundService.NameOf(alarm.SoundId),
                alarm.SoundFile ?? "",
                alarm.Note ?? "",
                alarm.SnoozeMinutes,
                alarm.Enabled ? "نعم" : "لا",
                alarm.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "",
            });
        }

        XlsxService.Write(
            path,
            "التنبيهات",
            Headers,
            rows,
            new[] { 10d, 16d, 12d, 18d, 30d, 34d, 14d, 8d, 14d });
    }

    public static string RepeatText(AlarmItem alarm)
    {
        // Dated alarms get the dated label whatever their Repeat; every Repeat other than Once and
        // Daily gets the every-N-days label.
        return alarm.IsDated ? "بتاريخ محدد" : alarm.Repeat switch
        {
            AlarmRepeat.Once => "مرة واحدة",
            AlarmRepeat.Daily => "يوميًا",
            _ => "كل عدد أيام",
        };
    }

    public static ImportResult Import(string path, IEnumerable<AlarmItem> existing)
    {
        var result = new ImportResult();
        List<List<string>> data;
        try
        {
            // A read failure is returned as the exception message instead of being thrown.
            data = XlsxService.Read(path);
        }
        catch (Exception ex)
        {
            result.FatalError = ex.Message;
            return result;
        }

        if (data.Count == 0)
        {
            result.FatalError = "الملف فارغ";
            return result;
        }

        // Row 0 is skipped when any of its cells looks like a header; separately, the column map
        // is built from row 0 and falls back to fixed positions when it names fewer than three
        // columns.
        var start = LooksLikeHeader(data[0]) ? 1 : 0;
        var columns = BuildColumnMap(data[0]);

        // Seeded with the keys of existing alarms; accepted rows add their keys too, so a row
        // repeated inside the file counts as a duplicate.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var alarm in existing)
        {
            seen.Add(Key(alarm));
        }

        for (var r = start; r < data.Count; r++)
        {
            var row = data[r];
            // Wholly blank rows are skipped and are not counted anywhere.
            if (row.All(string.IsNullOrWhiteSpace))
            {
                continue;
            }

            if (!TryParseRow(row, columns, out var alarm, out var problem))
            {
                result.Invalid++;
                if (result.Problems.Count < 8)
                {
                    // r+1 is the spreadsheet row number: with a header row, the first data row is
                    // reported as row 2.
                    result.Problems.Add($"صف {r + 1}: {problem}");
                }

                continue;
            }

            if (!seen.Add(Key(alarm)))
            {
                result.Duplicates++;
                continue;
            }

            result.NewAlarms.Add(alarm);
        }

        // A file holding only a header or blank rows ends as a fatal error, which then becomes the
        // summary.
        if (result.Added == 0 && result.Duplicates == 0 && result.Invalid == 0)
        {
            result.FatalError = "لا توجد صفوف تنبيهات في الملف";
        }

        return result;
    }

    private static bool LooksLikeHeader(List<string> row)
    {
        // A first cell that reads as a time is data in the fixed headerless order, even when a
        // later cell, such as the every-N-days repeat label, starts with a header word.
        if (row.Count > 0 && TryParseTime(row[0], out _, out _))
        {
            return false;
        }

        foreach (var cell in row)
        {
            if (string.IsNullOrWhiteSpace(cell))
            {
                continue;
            }

            foreach (var header in Headers)
            {
                // Only the first word of each header is compared, as a prefix of the trimmed cell.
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
        var columns = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < headerRow.Count; i++)
        {
            var text = headerRow[i].Trim();
            if (text.Length == 0)
            {
                continue;
            }

            // Prefix matches on the trimmed text, tried in this order; a later column with the
            // same header overwrites the earlier index. The enabled header is accepted with or
            // without diacritics.
            if (text.StartsWith("الوقت")) columns["time"] = i;
            else if (text.StartsWith("التكرار")) columns["repeat"] = i;
            else if (text.StartsWith("كل عدد")) columns["everyN"] = i;
            else if (text.StartsWith("النغمة")) columns["sound"] = i;
            else if (text.StartsWith("ملف الصوت")) columns["soundFile"] = i;
            else if (text.StartsWith("الملاحظة")) columns["note"] = i;
            else if (text.StartsWith("التأجيل")) columns["snooze"] = i;
            else if (text.StartsWith("مُفعّل") || text.StartsWith("مفعّل") || text.StartsWith("مفعل")) columns["enabled"] = i;
            else if (text.StartsWith("التاريخ")) columns["date"] = i;
        }

        // ترتيب ثابت بلا رأس: الوقت، التكرار، كل عدد أيام، النغمة، ملف الصوت، الملاحظة، التأجيل، مُفعّل، التاريخ.
        if (columns.Count < 3)
        {
            // Fewer than three recognized headers, e.g. when the first row is data, discards any
            // partial matches and maps Keys[i] to column i.
            columns.Clear();
            for (var i = 0; i < Headers.Length; i++)
            {
                columns[Keys[i]] = i;
            }
        }

        return columns;
    }

    private static string Cell(List<string> row, Dictionary<string, int> map, string key)
    {
        // A missing key, or a row too short for the index, reads as an empty string, so short rows
        // parse with defaults.
        return map.TryGetValue(key, out var index) && index < row.Count && index >= 0 ? row[index].Trim() : "";
    }

    private static bool TryParseRow(
        List<string> row,
        Dictionary<string, int> map,
        out AlarmItem alarm,
        out string problem)
    {
        alarm = new AlarmItem();
        problem = "";

        // Time is the only cell whose absence fails the row; a date fails it only when present and
        // unparseable.
        if (!TryParseTime(Cell(row, map, "time"), out var hour, out var minute))
        {
            problem = "وقت غير صالح (استخدم مثلًا 06:30)";
            return false;
        }

        var repeatText = Cell(row, map, "repeat");
        var everyN = int.TryParse(Cell(row, map, "everyN"), out var n) ? n : 0;
        // Checks run in the order below, and text that matches none of them, with no positive days
        // count, stays Daily. E.g. the Arabic for 'every 3 days' with a blank days cell becomes
        // EveryNDays, and the digit filter gives 3; with no digits it gives 2. The exported dated
        // label matches none of the words, so such rows come back Daily with their Date set.
        var repeat = AlarmRepeat.Daily;
        if (repeatText.Contains("يومي", StringComparison.Ordinal) && !repeatText.Contains("كل", StringComparison.Ordinal))
        {
            repeat = AlarmRepeat.Daily;
        }
        else if (repeatText.Contains("مرة", StringComparison.Ordinal))
        {
            repeat = AlarmRepeat.Once;
        }
        else if (repeatText.Contains("كل", StringComparison.Ordinal))
        {
            repeat = AlarmRepeat.EveryNDays;
        }
        else if (everyN > 0)
        {
            repeat = AlarmRepeat.EveryNDays;
        }

        if (repeat is AlarmRepeat.EveryNDays && everyN <= 0)
        {
            // «كل 3 أيام» يُقرأ رقمها من نصٍّ مثل هذا: تنقية الرقم وحده.
            everyN = int.TryParse(new string(repeatText.Where(char.IsDigit).ToArray()), out var digits) ? digits : 2;
        }

        var soundText = Cell(row, map, "sound");
        // Falls back to the first built-in sound; a cell matches a built-in by exact display name,
        // or by id ignoring case.
        var soundId = SoundService.Builtins[0].Id;
        foreach (var builtin in SoundService.Builtins)
        {
            if (string.Equals(builtin.Name, soundText, StringComparison.Ordinal)
                || string.Equals(builtin.Id, soundText, StringComparison.OrdinalIgnoreCase))
            {
                soundId = builtin.Id;
                break;
            }
        }

        // A missing or non-numeric snooze gives 5 minutes; numbers are clamped to 1..120, so 0
        // becomes 1 and 300 becomes 120.
        var snooze = int.TryParse(Cell(row, map, "snooze"), out var sn) ? Math.Clamp(sn, 1, 120) : 5;

        var enabledText = Cell(row, map, "enabled");
        // An empty cell means enabled; the exported 'no' text, 'false' in any case, or '0'
        // disables the alarm.
        var enabled = !enabledText.Contains("لا", StringComparison.Ordinal)
            && !enabledText.Equals("false", StringComparison.OrdinalIgnoreCase)
            && enabledText != "0";

        DateTime? date = null;
        var dateText = Cell(row, map, "date");
        if (dateText.Length > 0)
        {
            // Tried with the invariant culture first, then with Egyptian Arabic; only the date
            // part is kept.
            if (!DateTime.TryParse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed)
                && !DateTime.TryParse(dateText, new CultureInfo("ar-EG"), DateTimeStyles.None, out parsed))
            {
                problem = "تاريخ غير صالح (استخدم 2026-12-20)";
                return false;
            }

            date = parsed.Date;
        }

        alarm.Hour = hour;
        alarm.Minute = minute;
        alarm.Repeat = repeat;
        // The days count is at least 1, even for alarms that don't repeat every N days.
        alarm.EveryNDays = Math.Max(1, everyN);
        alarm.SoundId = soundId;
        alarm.SoundFile = Cell(row, map, "soundFile");
        alarm.Note = Cell(row, map, "note");
        alarm.SnoozeMinutes = snooze;
        alarm.Enabled = enabled;
        if (date is not null)
        {
            alarm.Date = date;
        }

        return true;
    }

    /// <remarks>
    /// الوقت في Excel يكون أحيانًا كسرًا عشريًا (0.25 = 06:00) أو نصًا (6:30).
    /// ما لا نفهمه يُرفض بدل أن يُخمَّن خطأً من ملف شخص آخر.
    /// </remarks>
    public static bool TryParseTime(string text, out int hour, out int minute)
    {
        hour = 0;
        minute = 0;

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        text = text.Trim();

        // A separator needs text before it. E.g. '6.30' gives 06:30. A number starting '0.' is a
        // day fraction from a time cell and goes to the fraction branch: '0.25' gives 06:00.
        var colon = text.IndexOfAny(new[] { ':', '٫', '.' });
        if (colon > 0 && !text.StartsWith("0.", StringComparison.Ordinal))
        {
            var h = text[..colon];
            var m = text[(colon + 1)..];
            if (int.TryParse(h, out hour) && int.TryParse(m, out minute) && hour is >= 0 and <= 23 && minute is >= 0 and <= 59)
            {
                return true;
            }
        }

        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var fraction) && fraction > 0 && fraction < 1)
        {
            // Rounds to whole minutes and wraps 1440 to 0, so 0.9999 becomes 00:00.
            var minutes = (int)Math.Round(fraction * 24 * 60) % (24 * 60);
            hour = minutes / 60;
            minute = minutes % 60;
            return true;
        }

        // A bare whole number from 0 to 23 is an hour on the hour, e.g. '7' gives 07:00; text
        // containing a period is refused here.
        if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var whole)
            && whole >= 0 && whole <= 23 && !text.Contains('.'))
        {
            hour = (int)whole;
            minute = 0;
            return true;
        }

        return false;
    }

    /// <summary>
    /// مفتاح كشف المكرر: الوقت والتكرار والملاحظة والتاريخ معًا، إذ قد يشترك
    /// تنبيهان مختلفان في الوقت والتكرار.
    /// </summary>
    private static string Key(AlarmItem alarm)
    {
        // The days count enters the key only for every-N alarms, and the note is trimmed, so notes
        // that differ only in outer spaces collide. A set date wins over Repeat and the export
        // writes the dated label instead, so a dated alarm's key leaves the repeat out.
        var interval = alarm.Repeat == AlarmRepeat.EveryNDays && !alarm.IsDated ? alarm.EveryNDays : 0;
        var repeat = alarm.IsDated ? -1 : (int)alarm.Repeat;
        var date = alarm.Date?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "";
        return $"{alarm.Hour:00}:{alarm.Minute:00}|{repeat}|{interval}|{(alarm.Note ?? "").Trim()}|{date}";
    }
}
