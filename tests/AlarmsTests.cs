/*
 * Alarms tab: the service arms each repeat kind, the list's countdown follows the ticks, alarms
 * ring, snooze and re-arm, and survive a save and reload without their ringing state; an xlsx
 * export imports back as the same alarms, and an import with bad rows reports them.
 */
using Avalonia.Controls;
using ClosedXML.Excel;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using SolteBex.Models;
using SolteBex.Services;
using SolteBex.Views;
using Xunit;

namespace SolteBex.Tests;

public class AlarmsTests
{
    private static DateTime At(int day, int hour, int minute) => new(2025, 3, day, hour, minute, 0);

    [AvaloniaFact]
    public void Service_arms_rings_snoozes_and_rearms_each_repeat_kind()
    {
        var now = At(3, 8, 0);
        var service = new AlarmService([]);
        var fired = new List<AlarmItem>();
        service.AlarmFired += fired.Add;
        var daily = new AlarmItem { Hour = 7, Repeat = AlarmRepeat.Daily };
        var everyN = new AlarmItem { Hour = 9, Repeat = AlarmRepeat.EveryNDays, EveryNDays = 3 };
        var once = new AlarmItem { Hour = 8, Minute = 30, Repeat = AlarmRepeat.Once };
        var dated = new AlarmItem { Hour = 6, Minute = 15, Date = new DateTime(2025, 3, 10) };
        var interval = new AlarmItem { Repeat = AlarmRepeat.Interval, IntervalMinutes = 120, StartAt = At(3, 9, 0) };
        foreach (var a in new[] { daily, everyN, once, dated, interval })
        {
            service.Add(a, now);
        }

        Assert.Equal(At(4, 7, 0), daily.NextFireAt);
        Assert.Equal(At(3, 9, 0), everyN.NextFireAt);
        Assert.Equal(At(3, 8, 30), once.NextFireAt);
        Assert.Equal(At(10, 6, 15), dated.NextFireAt);
        Assert.Equal(At(3, 9, 0), interval.NextFireAt);

        var window = new Window { Content = new AlarmsView(service), Width = 1200, Height = 700 };
        window.Show();
        service.Tick(now.AddMinutes(10));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "00:20:00");

        service.Tick(At(3, 8, 30));
        Assert.Same(once, Assert.Single(fired));
        Assert.False(once.Enabled);
        // A snoozed once-only alarm rings again at its snooze time; stopping it then ends it.
        service.Snooze(once, At(3, 8, 30));
        service.Tick(At(3, 8, 35));
        Assert.Equal([once, once], fired);
        service.StopRinging(once, At(3, 8, 36));
        Assert.Equal((false, null), (once.Enabled, once.NextFireAt));

        service.Tick(At(3, 9, 0).AddSeconds(30));
        Assert.Equal([once, once, everyN, interval], fired);
        Assert.Equal(At(6, 9, 0), everyN.NextFireAt);
        Assert.Equal(At(3, 11, 0), interval.NextFireAt);

        service.Snooze(interval, At(3, 9, 1));
        Assert.Equal(At(3, 9, 6), interval.NextFireAt);
        service.Tick(At(3, 9, 6));
        Assert.Same(interval, fired[^1]);
        window.Close();

        // Saved while ringing: the reloaded alarm is not stuck as ringing and keeps its times.
        Assert.True(interval.IsRinging);
        var reloaded = AlarmService.Load();
        Assert.Equal(5, reloaded.Count);
        Assert.False(reloaded[4].IsRinging);
        Assert.Equal(interval.NextFireAt, reloaded[4].NextFireAt);
        Assert.Equal(everyN.LastFiredDate, reloaded[1].LastFiredDate);
    }

    [AvaloniaFact]
    public void Xlsx_export_imports_back_as_the_same_alarms()
    {
        var alarms = new[]
        {
            new AlarmItem { Hour = 6, Minute = 30, Repeat = AlarmRepeat.Daily, Note = "الفجر", SoundId = "bell", SnoozeMinutes = 10 },
            new AlarmItem { Hour = 14, Repeat = AlarmRepeat.EveryNDays, EveryNDays = 3, SoundId = "pulse", Enabled = false },
            new AlarmItem { Hour = 22, Minute = 15, Repeat = AlarmRepeat.Once, Note = "إغلاق" },
            new AlarmItem { Hour = 7, Minute = 5, Date = new DateTime(2026, 12, 20), SoundId = "chime" },
        };
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        AlarmXlsx.Export(path, alarms);

        var result = AlarmXlsx.Import(path, []);
        Assert.Null(result.FatalError);
        static object Fields(AlarmItem a) =>
            (a.Hour, a.Minute, a.Repeat, a.Repeat == AlarmRepeat.EveryNDays ? a.EveryNDays : 0, a.Note, a.Date, a.SoundId, a.SnoozeMinutes, a.Enabled);
        Assert.Equal(alarms.Select(Fields), result.NewAlarms.Select(Fields));

        // Importing the same file again over the list adds nothing, a dated alarm whatever its
        // repeat, which the dated label doesn't carry.
        alarms[3].Repeat = AlarmRepeat.Once;
        var again = AlarmXlsx.Import(path, alarms);
        Assert.Equal((0, 4), (again.Added, again.Duplicates));

        // A file without the header row keeps a first row that repeats every N days.
        var headerless = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        XlsxService.Write(headerless, "s", ["14:00", "كل عدد أيام", "3"], [], [10, 10, 10]);
        var row = Assert.Single(AlarmXlsx.Import(headerless, []).NewAlarms);
        Assert.Equal((14, AlarmRepeat.EveryNDays, 3), (row.Hour, row.Repeat, row.EveryNDays));
    }

    [AvaloniaFact]
    public void Import_reports_bad_rows_and_unreadable_files()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        object?[] good = ["", "يوميًا", 0, "جرس", "", "قهوة", 5, "لا", ""];
        XlsxService.Write(path, "s", AlarmXlsx.Headers,
        [
            new object?[] { "25:99", "يوميًا", 0, "", "", "", 5, "نعم", "" },
            good,
            new object?[] { "07:00", "مرة واحدة", 0, "", "", "", 5, "نعم", "ليس تاريخًا" },
            good,
        ], [10, 10, 10, 10, 10, 10, 10, 10, 10]);
        // The good rows hold 06:00 as Excel keeps a typed time: as a time, and as its day fraction.
        using (var book = new XLWorkbook(path))
        {
            book.Worksheet(1).Cell(3, 1).Value = new TimeSpan(6, 0, 0);
            book.Worksheet(1).Cell(5, 1).Value = 0.25;
            book.Save();
        }

        var result = AlarmXlsx.Import(path, []);
        Assert.Equal((1, 1, 2), (result.Added, result.Duplicates, result.Invalid));
        Assert.StartsWith("صف 2:", result.Problems[0]);
        Assert.StartsWith("صف 4:", result.Problems[1]);
        var alarm = result.NewAlarms[0];
        Assert.Equal((6, 0, "bell", false), (alarm.Hour, alarm.Minute, alarm.SoundId, alarm.Enabled));

        var notXlsx = Path.GetTempFileName();
        File.WriteAllText(notXlsx, "not a workbook");
        Assert.NotNull(AlarmXlsx.Import(notXlsx, []).FatalError);
    }
}
